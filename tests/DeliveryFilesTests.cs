/*
 * Tests that DeliveryFunctions writes and reads back a delivery file only for its own user and id.
 * They also check that files in the delivered folder are uploaded and end up in the grid and in
 * the right folders. Every test sets static Nastaveni values. xUnit does not run tests of the same
 * Collection in parallel, which keeps those values from being shared between running tests.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace TB_Client.Tests
{
    [Collection("client")]
    public class DeliveryFilesTests
    {
        /// <summary>
        /// lastDistance feeds both drivenKm and the trace's only w. The upload test expects 7 in
        /// drivenAccept for lastDistance 7.
        /// </summary>
        private static DeliveryData Delivery(int id, int lastDistance)
        {
            return new DeliveryData
            {
                userId = Nastaveni.userId,
                delivery = new DeliveryPublic { profile = "Driver", cargo = "Apples" },
                dataDecrypted = new DeliveryDetail { deliveryId = id, userId = Nastaveni.userId, profile = "Driver", cargo = "Apples", drivenKm = lastDistance, market = "cargo_market" },
                truck = new Truck { Id = "truck.one", LicensePlate = "1AB 2345" },
                trace = new List<Trace> { new Trace { x = 1, y = 2, w = lastDistance } }
            };
        }

        [Fact]
        public void SavedFileLoadsBackOnlyForItsUser()
        {
            Ui.Run(() =>
            {
                Nastaveni.userId = 45;
                DeliveryData saved = Delivery(123, 12);
                Assert.True(new DeliveryFunctions().SaveFile(saved));
                // SaveFile names the file after the delivery id plus ".tb" in the deliveries
                // folder.
                string file = Nastaveni.folderDeliveries + "123.tb";
                string text = File.ReadAllText(file);
                File.Delete(file);
                // The detail's field name must not appear in the saved text.
                Assert.DoesNotContain("drivenKm", text);
                // Comparing the serialized JSON checks that every field survives the round trip,
                // not just the object type.
                Assert.Equal(JsonConvert.SerializeObject(saved), JsonConvert.SerializeObject(new DeliveryFunctions().LoadFile("123", text)));

                // The same text fails under another id (124) and, on the next lines, under another
                // user (46).
                Assert.ThrowsAny<Exception>(() => new DeliveryFunctions().LoadFile("124", text));
                Nastaveni.userId = 46;
                Assert.ThrowsAny<Exception>(() => new DeliveryFunctions().LoadFile("123", text));
                // Id 0 is refused, and no file is written for it.
                Assert.False(new DeliveryFunctions().SaveFile(Delivery(0, 1)));
                Assert.False(File.Exists(Nastaveni.folderDeliveries + "0.tb"));
                // Resets the user for the other tests in the collection.
                Nastaveni.userId = 0;
            });
        }

        [Fact]
        public void DeliveredFilesAreUploadedOneAfterAnother()
        {
            Ui.Run(() =>
            {
                StandIns.ServiceRunning();
                new DeliveryFunctions().SaveFile(Delivery(201, 7));
                File.Move(Nastaveni.folderDeliveries + "201.tb", Nastaveni.folderDelivered + "201.tb");
                // 202 is not a delivery, so its upload must end as not sent.
                File.WriteAllText(Nastaveni.folderDelivered + "202.tb", "not a delivery");
                Ui.Form.AddDelivery(201, 1, "Driver", "Apples", "Praha", "Brno", 7, 300, 72, "cargo_market");
                Ui.Form.AddDelivery(202, 2, "Driver", "Apples", "Praha", "Brno", 7, 300, 72, "cargo_market");
                new DeliveryFunctions().CheckUploadFolder();
                // The answers come in after CheckUploadFolder returns, so the test polls the
                // status cells.
                Ui.WaitUntil(() => (string)Ui.Cell(201, "status") == languages.stringy.sent && (string)Ui.Cell(202, "status") == languages.stringy.sent_not, "both files answered");
                Assert.NotNull(Ui.Cell(201, "serviceId"));
                Assert.Equal(7f, Ui.Cell(201, "drivenAccept"));
                // The accepted file leaves the delivered folder, and the refused one is moved to
                // the errors folder.
                Assert.Empty(Directory.GetFiles(Nastaveni.folderDelivered));
                Assert.True(File.Exists(Nastaveni.folderErrors + "202.tb"));

                new DeliveryFunctions().SaveFile(Delivery(201, 7));
                File.Move(Nastaveni.folderDeliveries + "201.tb", Nastaveni.folderDelivered + "201.tb");
                // Clearing the uploaded list lets 201 be sent a second time, so the answer is the
                // duplicate status.
                Nastaveni.uploaded.Clear();
                new DeliveryFunctions().CheckUploadFolder();
                Ui.WaitUntil(() => (string)Ui.Cell(201, "status") == languages.stringy.duplicate, "duplicate answered");
            });
        }
    }
}
