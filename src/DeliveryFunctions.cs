/*
 * Stores delivery records on disk and uploads finished ones to the server. LoadFile and SaveFile
 * convert between DeliveryData, which holds the detail as an object, and DeliveryDataForSave,
 * which holds it as a Crypt-processed JSON string; all other fields stay plain JSON. SaveFile
 * writes each record under its delivery id through a temporary file. CheckUploadFolder posts files
 * from the delivered folder to the server one at a time on background threads, reports each result
 * through Globals.form, and then deletes the file or moves it to the errors folder. The remaining
 * classes are the JSON shapes used by these records and by related server and telemetry data.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace TB_Client
{
    /// <summary>
    /// Holds no state of its own; every path and id comes from Nastaveni, and upload results go to
    /// Globals.form.
    /// </summary>
    class DeliveryFunctions
    {
        /// <summary>
        /// _data is the saved JSON text, and only its data field goes through Crypt, keyed by
        /// fileName followed by Nastaveni.userId. That key matches SaveFile's only when fileName is
        /// the bare delivery id, such as "123" rather than "123.tb". No exception is caught here,
        /// so a bad parse or Crypt failure reaches the caller.
        /// </summary>
        public DeliveryData LoadFile(string fileName, string _data)
        {
            DeliveryData resp = new DeliveryData();
            DeliveryDataForSave file = JsonConvert.DeserializeObject<DeliveryDataForSave>(_data);
            resp.userId = file.userId;
            resp.delivery = file.delivery;
            resp.dataDecrypted = JsonConvert.DeserializeObject<DeliveryDetail>(Crypt.decryptRJ256Encrypt(file.data, fileName + Nastaveni.userId.ToString()));
            resp.truck = file.truck;
            resp.trailers = file.trailers;
            resp.trace = file.trace;
            return resp;
        }
        /// <summary>
        /// Returns true only once &lt;id&gt;.tb is in place; every failure is logged and returned
        /// as false rather than thrown.
        /// </summary>
        public bool SaveFile(DeliveryData actual)
        {
            DeliveryDataForSave file = new DeliveryDataForSave();
            string data = "";
            try
            {
                file.userId = actual.userId;
                file.delivery = actual.delivery;
                // The key is the delivery id followed by the user id, so delivery 123 for user 7
                // gives "1237". A null dataDecrypted throws here and is handled by the first
                // catch.
                file.data = Crypt.encryptRJ256Encrypt(JsonConvert.SerializeObject(actual.dataDecrypted), actual.dataDecrypted.deliveryId.ToString() + Nastaveni.userId.ToString());
                file.truck = actual.truck;
                file.trailers = actual.trailers;
                file.trace = actual.trace;
                data = JsonConvert.SerializeObject(file);
            }
            catch (Exception ex)
            {
                Log.update("! Problem with saving (1): " + ex.Message);
                return false;
            }
            // A zero delivery id is refused only after serialization has run, so no file named
            // 0.tb is ever written.
            if (actual.dataDecrypted.deliveryId == 0) return false;
            try
            {
                // Writes to <id>.tmp first, with write-through and a 65536-byte buffer, so a
                // failure mid-write leaves any earlier <id>.tb untouched.
                using (var fs = File.Create(Nastaveni.folderDeliveries + actual.dataDecrypted.deliveryId.ToString() + ".tmp", 1 << 16, FileOptions.WriteThrough))
                {
                    using (TextWriter tw = new StreamWriter(fs))
                    {
                        tw.Write(data);
                    }
                }
                // File.Move fails when the target exists, so the old .tb is deleted first; until
                // the move completes, only the .tmp copy exists.
                if (File.Exists(Nastaveni.folderDeliveries + actual.dataDecrypted.deliveryId.ToString() + ".tb"))
                {
                    File.Delete(Nastaveni.folderDeliveries + actual.dataDecrypted.deliveryId.ToString() + ".tb");
                }
                File.Move(Nastaveni.folderDeliveries + actual.dataDecrypted.deliveryId.ToString() + ".tmp", Nastaveni.folderDeliveries + actual.dataDecrypted.deliveryId.ToString() + ".tb");
                return true;
            }
            catch (Exception ex)
            {
                Log.update("! Problem with saving (2): " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Handles only the first file that Directory.GetFiles returns. After that file is accepted
        /// or refused, the worker calls this method again, which starts a new thread for the next
        /// file. Uploads therefore run one after another until the folder is empty or an upload
        /// throws.
        /// </summary>
        public void CheckUploadFolder()
        {
            string[] filesDeliveriesUpload = Directory.GetFiles(Nastaveni.folderDelivered);
            Log.update("Found files for upload (" + filesDeliveriesUpload.Length + ")");
            if (filesDeliveriesUpload.Length == 0) return;
            Thread tr = new Thread(() =>
            {
                // The file name without its extension must be an integer, since it is used as the
                // upload id.
                int fileId = Convert.ToInt32(Path.GetFileNameWithoutExtension(filesDeliveriesUpload[0]));
                // Nastaveni.uploaded records ids whose upload has started. An id is added before
                // the request and is not removed here, so a later call that finds the same file
                // first stops at this point.
                if (Nastaveni.uploaded.Contains(fileId))
                {
                    Log.update(" - Still uploading file " + fileId);
                    return;
                }
                Log.update(" - Try upload file " + fileId + " (" + new FileInfo(filesDeliveriesUpload[0]).Length + ")");
                Nastaveni.uploaded.Add(fileId);
                // The user id goes in the query string, and Nastaveni.verze appears in both the
                // user agent and the URL path.
                NameValueCollection post = new NameValueCollection();
                post.Add("userId", Nastaveni.userId.ToString());
                WebClient webClient = new WebClient();
                webClient.Encoding = Encoding.UTF8;
                webClient.QueryString = post;
                WebHeaderCollection header = new WebHeaderCollection();
                header[HttpRequestHeader.UserAgent] = "TalroDexClient/" + Nastaveni.verze;
                webClient.Headers = header;
                try
                {
                    // Blocking upload of the whole file; any network or HTTP error lands in the
                    // catch below, which leaves the file in the upload folder and its id in
                    // Nastaveni.uploaded, so it is not retried by this path until that set is
                    // cleared.
                    byte[] responseArray = webClient.UploadFile(Nastaveni.url_php + Nastaveni.verze + "/delivery", "POST", filesDeliveriesUpload[0]);
                    string response = Encoding.UTF8.GetString(responseArray);
                    // The raw response reaches the log only when the user's console flag is set,
                    // but it is always written to the console.
                    if (Globals.form.jsonUser.console) Log.update("delivery:\r" + response);
                    Console.WriteLine("delivery:\r" + response);
                    // status, accept and duplicity together choose among the Accepted,
                    // AcceptedDuplicate and Refused statuses. deliveryIdLocal identifies which
                    // local delivery the form updates.
                    ResponseDelivery sendResponse = JsonConvert.DeserializeObject<ResponseDelivery>(response);
                    if (sendResponse.status)
                    {
                        if (sendResponse.accept)
                        {
                            Log.update("  - File is uploaded, delivery ID " + sendResponse.deliveryId);
                            Console.WriteLine("  - File is uploaded, delivery ID " + sendResponse.deliveryId);
                            // Both statuses carry the server delivery id, and the local file is
                            // deleted.
                            if (sendResponse.duplicity)
                            {
                                Globals.form.SetStatusDelivery(sendResponse.deliveryIdLocal, (int)_StatusDelivery.AcceptedDuplicate, sendResponse.deliveryId);
                            }
                            else
                            {
                                Globals.form.SetStatusDelivery(sendResponse.deliveryIdLocal, (int)_StatusDelivery.Accepted, sendResponse.deliveryId);
                            }
                            // Runs for both accepted statuses, passing the server's drivenAccept
                            // and game values to the form before the file is deleted.
                            Globals.form.setDrivenAccept(sendResponse.deliveryIdLocal, sendResponse.drivenAccept, sendResponse.game);
                            File.Delete(filesDeliveriesUpload[0]);
                        }
                        else
                        {
                            // Rejected by the server: Refused, and the file is moved to the
                            // errors folder, replacing any earlier file of the same name, so
                            // File.Move does not fail on an existing target.
                            Globals.form.SetStatusDelivery(sendResponse.deliveryIdLocal, (int)_StatusDelivery.Refused, (int)_DeliveryReturnable.Default);
                            Log.update("  - File is uploaded, " + sendResponse.msg);
                            Console.WriteLine("  - File is uploaded, " + sendResponse.msg);
                            if (File.Exists(Nastaveni.folderErrors + Path.GetFileName(filesDeliveriesUpload[0]))) File.Delete(Nastaveni.folderErrors + Path.GetFileName(filesDeliveriesUpload[0]));
                            File.Move(filesDeliveriesUpload[0], Nastaveni.folderErrors + Path.GetFileName(filesDeliveriesUpload[0]));
                        }
                    }
                    else
                    {
                        // A false status is treated the same as a rejection: the status becomes
                        // Refused and the file is moved to the errors folder.
                        Globals.form.SetStatusDelivery(sendResponse.deliveryIdLocal, (int)_StatusDelivery.Refused, (int)_DeliveryReturnable.Default);
                        Log.update(" ! Server not accept file.");
                        Log.update("  - " + response);
                        Console.WriteLine(" - " + response);
                        if (File.Exists(Nastaveni.folderErrors + Path.GetFileName(filesDeliveriesUpload[0]))) File.Delete(Nastaveni.folderErrors + Path.GetFileName(filesDeliveriesUpload[0]));
                        File.Move(filesDeliveriesUpload[0], Nastaveni.folderErrors + Path.GetFileName(filesDeliveriesUpload[0]));
                    }
                    // Reached only after the file has been deleted or moved, so the next call sees
                    // the folder without it.
                    CheckUploadFolder();
                }
                catch (Exception ex)
                {
                    Log.update(" ! Error server");
                    Log.update("  - " + ex.Message);
                    Console.WriteLine(" - " + ex.Message);
                }
                finally
                {
                    // The WebClient is disposed on success and on failure alike.
                    webClient.Dispose();
                }
                return;
            });
            tr.Start();
        }
    }
    /// <summary>
    /// In-memory form of a saved delivery, with the detail already parsed; LoadFile builds it and
    /// SaveFile reads it.
    /// </summary>
    class DeliveryData
    {
        public int userId;
        public DeliveryPublic delivery;
        public DeliveryDetail dataDecrypted;
        public Truck truck;
        public List<Trailer> trailers = new List<Trailer>();
        public List<Trace> trace = new List<Trace>();
    }
    /// <summary>
    /// On-disk form written by SaveFile; it matches DeliveryData except that the detail is kept as
    /// the Crypt string in data.
    /// </summary>
    class DeliveryDataForSave
    {
        public int userId;
        public DeliveryPublic delivery;
        public string data;
        public Truck truck;
        public List<Trailer> trailers = new List<Trailer>();
        public List<Trace> trace = new List<Trace>();
    }
    /// <summary>
    /// Trace points are stored in plain JSON in both record forms, outside the Crypt-processed
    /// detail.
    /// </summary>
    class Trace
    {
        public double x;
        public double y;
        public int r;
        public int s;
        public int d;
        public int w;
        public int t;
    }
    class Truck
    {
        public string Id;
        public string BrandId;
        public string Brand;
        public string Name;
        public string LicensePlate;
        public string LicensePlateCountry;
        public string LicensePlateCountryId;
    }
    class Trailer
    {
        public string Id;
        public string LicensePlate;
        public string LicensePlateCountry;
        public string LicensePlateCountryId;
    }
    class DeliveryPublic
    {
        public string profile;
        public string cargo;
        public string citySource;
        public string companySource;
        public string cityDestination;
        public string companyDestination;
    }
    /// <summary>
    /// Newtonsoft runs field initializers before it fills fields, so a saved detail without the
    /// clean or distanceFromNavigation key keeps true or -10.
    /// </summary>
    class DeliveryDetail
    {
        public int deliveryId;
        public string hash;
        public uint deliveryUint;
        public int timestamp;
        public string versionCL;
        public string versionGame;
        public bool offline;
        public int startDate;
        public int userId;
        public int gameId;
        public string profile;
        public float scale;
        public int faul;
        public float maxSpeedValue;
        public float maxSpeedKph;
        public float maxSpeedMph;
        public bool clean = true;
        public float distanceFromPlanned;
        public float distanceFromNavigation = -10;
        public float remains;
        public float drivenKm;
        public float drivenKmWithoutCL;
        public float odometerLast;
        public float fuel;
        public float fuelRefuel;
        public float fuelUsed;
        public string truckersMP;
        public int total_fuel_price;
        public int total_fuel_litres;
        /// <summary>
        /// These lists start empty, so a detail created in code never has them null, though JSON
        /// with an explicit null would replace them.
        /// </summary>
        public List<CheckProcess> cheats = new List<CheckProcess>();
        public List<Event> events = new List<Event>();
        public List<string> saveData = new List<string>();
        public string citySource;
        public string citySourceId;
        public string companySource;
        public string companySourceId;
        public string cityDestination;
        public string cityDestinationId;
        public string companyDestination;
        public string companyDestinationId;
        public string cargo;
        public string cargoId;
        public int cargoDamage;
        public float cargoMass;
        public string market;
        public bool specialJob;
        public int remainingDeliveryTime;
        public int deliveryTime;
        public int fines;
        public int tollgates;
        public int ferries;
        public int trains;
        public int session;
        public string saveFile;
        /// <summary>
        /// Nested inside DeliveryDetail, so it is serialized and passed through Crypt together with
        /// the rest of the detail.
        /// </summary>
        public Delivered delivered;
    }
    class Event
    {
        public int id;
        public float payAmount;
        public float amount;
        public string offence;
        public string sourceId;
        public string sourceName;
        public string targetId;
        public string targetName;
        public int timestamp;
        public double x;
        public double y;
        public float speedValue;
        public float speedKph;
        public float speedMph;
    }
    /// <summary>
    /// Its four Time fields use the SCSSdkClient telemetry type, so their JSON shape follows that
    /// library's class.
    /// </summary>
    class Delivered
    {
        public int timestamp;
        public string versionCL;
        public string versionGame;
        public float fuel;
        public float distanceKmInGame;
        public float distanceKmInClient;
        public int earnedXp;
        public bool autoLoaded;
        public bool autoParked;
        public int cargoDamage;
        public long revenue;
        public int total_fuel_price;
        public int total_fuel_litres;
        public SCSSdkClient.Object.SCSTelemetry.Time started;
        public SCSSdkClient.Object.SCSTelemetry.Time startedBackup;
        public SCSSdkClient.Object.SCSTelemetry.Time finished;
        public SCSSdkClient.Object.SCSTelemetry.Time deliveryTime;
    }
    /// <summary>
    /// units defaults to the string "0" rather than to a number or null.
    /// </summary>
    class DispatchJob
    {
        public int idJob;
        public int idOffer;
        public int idOfferConvoy;
        public int game;
        public string profile;
        public bool steam;
        public bool quicksave;
        public string cargo;
        public string variant;
        public string definition;
        public string citySource;
        public string companySource;
        public string cityDestination;
        public string companyDestination;
        public int distance;
        public int expiration;
        public string units = "0";
    }
    class Notifi
    {
        public int id;
        public string name;
        public string image;
        public int timestamp;
    }
    /// <summary>
    /// tmpServer defaults to an empty string, so it is never null unless JSON sets it so; telemetry
    /// embeds the SDK's full telemetry object.
    /// </summary>
    class Status
    {
        public int userId;
        public string unique_id;
        public int gameId;
        public string gameString;
        public bool isTMP;
        public string tmpServer = "";
        public float drivenKmOdometer;
        public float drivenKmClient;
        public SCSSdkClient.Object.SCSTelemetry telemetry;
    }
    /// <summary>
    /// Stored in DeliveryDetail.cheats; path defaults to an empty string.
    /// </summary>
    public class CheckProcess
    {
        public string name;
        public string title;
        public string path = "";
    }
}
