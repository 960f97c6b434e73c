// Stand-in for the telemetry SDK's data object: one frame of the game's telemetry, with only the
// values that the client reads and the event flags that SCSSdkTelemetry (the stand-in reader) turns
// into events. Every nested object starts filled, so a frame that names only some values still
// reads; speeds are in metres per second, their Kph and Mph are worked out from them.

namespace SCSSdkClient.Object
{
    public class SCSTelemetry
    {
        public bool SdkActive;
        public bool Paused;
        public SCSGame Game;
        public Common CommonValues = new Common();
        public TruckData TruckValues = new TruckData();
        public Trailer[] TrailerValues = NewTrailers();
        public Job JobValues = new Job();
        public Navigation NavigationValues = new Navigation();
        public GamePlayEvents GamePlay = new GamePlayEvents();
        public SpecialEvents SpecialEventsValues = new SpecialEvents();

        private static Trailer[] NewTrailers()
        {
            Trailer[] trailers = new Trailer[10];
            for (int i = 0; i < trailers.Length; i++)
                trailers[i] = new Trailer();
            return trailers;
        }

        /// <summary>
        /// A game time in minutes.
        /// </summary>
        public class Time
        {
            public uint Value;
        }

        /// <summary>
        /// A span of game time in minutes, which can run below zero.
        /// </summary>
        public class Countdown
        {
            public int Value;
        }

        public class Movement
        {
            public float Value;
            public float Kph { get { return Value * 3.6f; } }
            public float Mph { get { return Value * 3.6f / 1.609344f; } }
        }

        public class Common
        {
            public float Scale;
            public Time GameTime = new Time();
        }

        public class TruckData
        {
            public TruckConstants ConstantsValues = new TruckConstants();
            public TruckCurrent CurrentValues = new TruckCurrent();
            public TruckPositioning Positioning = new TruckPositioning();
        }

        public class TruckConstants
        {
            public string Id = "";
            public string BrandId = "";
            public string Brand = "";
            public string Name = "";
            public string LicensePlate = "";
            public string LicensePlateCountry = "";
            public string LicensePlateCountryId = "";
            public Capacity CapacityValues = new Capacity();
        }

        public class Capacity
        {
            public float Fuel;
        }

        public class TruckCurrent
        {
            public Dashboard DashboardValues = new Dashboard();
            public Wheels WheelsValues = new Wheels();
        }

        public class Dashboard
        {
            public float Odometer;
            public Movement Speed = new Movement();
            public Fuel FuelValue = new Fuel();
        }

        public class Fuel
        {
            public float Amount;
        }

        public class Wheels
        {
            public bool[] OnGround = new bool[0];
        }

        public class TruckPositioning
        {
            public Placement TruckPosition = new Placement();
        }

        public class Placement
        {
            public Vector Position = new Vector();
            public Euler Orientation = new Euler();
        }

        public class Vector
        {
            public double X;
            public double Y;
            public double Z;
        }

        public class Euler
        {
            public float Heading;
        }

        public class Trailer
        {
            public bool Attached;
            public string Id = "";
            public string LicensePlate = "";
            public string LicensePlateCountry = "";
            public string LicensePlateCountryId = "";
        }

        public class Job
        {
            public bool CargoLoaded;
            public bool SpecialJob;
            public JobMarket Market;
            public uint PlannedDistanceKm;
            public Time DeliveryTime = new Time();
            public Countdown RemainingDeliveryTime = new Countdown();
            public string CitySource = "";
            public string CitySourceId = "";
            public string CityDestination = "";
            public string CityDestinationId = "";
            public string CompanySource = "";
            public string CompanySourceId = "";
            public string CompanyDestination = "";
            public string CompanyDestinationId = "";
            public Cargo CargoValues = new Cargo();
        }

        public class Cargo
        {
            public string Id = "";
            public string Name = "";
            public float Mass;
            public float CargoDamage;
        }

        public class Navigation
        {
            /// <summary>
            /// Metres to the destination.
            /// </summary>
            public float NavigationDistance;
            public Movement SpeedLimit = new Movement();
        }

        public class GamePlayEvents
        {
            public Fine FinedEvent = new Fine();
            public Payment TollgateEvent = new Payment();
            public Transport FerryEvent = new Transport();
            public Transport TrainEvent = new Transport();
            public Refuel RefuelEvent = new Refuel();
            public Delivery JobDelivered = new Delivery();
        }

        public class Fine
        {
            public long Amount;
            public Offence Offence;
        }

        public class Payment
        {
            public long PayAmount;
        }

        public class Transport
        {
            public long PayAmount;
            public string SourceId = "";
            public string SourceName = "";
            public string TargetId = "";
            public string TargetName = "";
        }

        public class Refuel
        {
            public float Amount;
        }

        public class Delivery
        {
            public bool AutoLoaded;
            public bool AutoParked;
            public float CargoDamage;
            public float DistanceKm;
            public int EarnedXp;
            public long Revenue;
            public Time DeliveryTime = new Time();
            public Time Started = new Time();
            public Time StartedBackup = new Time();
            public Time Finished = new Time();
        }

        /// <summary>
        /// The flags of the game's events in this frame; an event is raised when its flag turns on.
        /// </summary>
        public class SpecialEvents
        {
            public bool OnJob;
            public bool JobCancelled;
            public bool JobDelivered;
            public bool Fined;
            public bool Tollgate;
            public bool Ferry;
            public bool Train;
            public bool Refuel;
            public bool RefuelPayed;
        }
    }
}
