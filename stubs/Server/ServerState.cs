// Stand-in for the app's remote services: the in-memory data they keep (users, sign-in tokens,
// customers, jobs, punches, task entries, vehicles, expenses, assets, chat subscribers), seeded
// small and fresh for every start. Every call reads and changes this state under its lock.
namespace MobileTime_vNext.StandIn
{
    public class GeoPoint
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public GeoPoint(double lat, double lng) { Lat = lat; Lng = lng; }
    }

    public class UserAccount
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string IxLocation { get; set; }
        public string Name { get; set; }
        public string CellPhone { get; set; }
        public string Email { get; set; }
        public string Extension { get; set; }
        public string Division { get; set; }
        public Dictionary<string, string> Claims { get; set; } = new Dictionary<string, string>();
        public double? LastLng { get; set; }
        public double? LastLat { get; set; }
    }

    public class CustomerRecord
    {
        public int NameID { get; set; }
        public string Name { get; set; }
        public List<GeoPoint> Locations { get; set; } = new List<GeoPoint>();
    }

    public class ProjectRecord
    {
        public long ID { get; set; }
        public int NameID { get; set; }
        public string Description { get; set; }
    }

    public class JobRecord
    {
        public int ID { get; set; }
        public long ProjectID { get; set; }
        public string ShortDescription { get; set; }
        public double BidAmount { get; set; }
        public double ActualCost { get; set; }
        public double HoursToCompletion { get; set; }
    }

    /// <summary>A time-clock punch: Out is null while the user is punched in.</summary>
    public class TimePunch
    {
        public long ID { get; set; }
        public string UserName { get; set; }
        public DateTime In { get; set; }
        public DateTime? Out { get; set; }
        public string PunchinSource { get; set; }
    }

    /// <summary>Time spent on a job (TaskID is the job's ID): EndTime is null while it is open.</summary>
    public class TaskEntry
    {
        public int ID { get; set; }
        public string UserName { get; set; }
        public int TaskID { get; set; }
        public string Customer { get; set; }
        public string TaskDescription { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string WorkDone { get; set; } = "";
        public string Lunch { get; set; } = "";
        public string Materials { get; set; } = "";
    }

    public class VendorRecord
    {
        public int NameID { get; set; }
        public string Name { get; set; }
        public GeoPoint Position { get; set; }
    }

    public class VehicleRecord
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public int Odometer { get; set; }
        public bool PersonalUseFlag { get; set; }
    }

    public class MileageEntry
    {
        public long ID { get; set; }
        public string UserName { get; set; }
        public int VehicleID { get; set; }
        public int StartOdometer { get; set; }
        public int EndOdometer { get; set; }
        public string Location { get; set; }
        public string Reimburse { get; set; }
        public DateTime Time { get; set; }
    }

    public class ExpenseRecord
    {
        public long ID { get; set; }
        public string UserName { get; set; }
        public long TaskID { get; set; }
        public string VendorName { get; set; }
        public string VendorInvoiceNbr { get; set; }
        public double ReceiptAmt { get; set; }
        public double Gallons { get; set; }
        public int Mileage { get; set; }
        public int ExpenseType { get; set; }
        public byte[] Image { get; set; }
    }

    public class AssetRecord
    {
        public int ID { get; set; }
        public string AssetType { get; set; }
        public string Description { get; set; }
        public string Customer { get; set; }
        public string Location { get; set; }
        public int? TaskID { get; set; }
        public string TaskDescription { get; set; } = "";
    }

    public class ChatSubscriber
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Status { get; set; }
    }

    public class ServerState
    {
        public string ChatAuth { get; set; }
        public Dictionary<string, UserAccount> Users { get; } = new Dictionary<string, UserAccount>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Legacy PWDToken -> user name.</summary>
        public Dictionary<string, string> Tokens { get; } = new Dictionary<string, string>();
        /// <summary>Token service auth header value ("Bearer ...") -> user name.</summary>
        public Dictionary<string, string> AuthHeaders { get; } = new Dictionary<string, string>();
        public List<CustomerRecord> Customers { get; } = new List<CustomerRecord>();
        public List<ProjectRecord> Projects { get; } = new List<ProjectRecord>();
        public List<JobRecord> Jobs { get; } = new List<JobRecord>();
        public List<TimePunch> TimePunches { get; } = new List<TimePunch>();
        public List<TaskEntry> TaskEntries { get; } = new List<TaskEntry>();
        public List<VendorRecord> Vendors { get; } = new List<VendorRecord>();
        public List<VehicleRecord> Vehicles { get; } = new List<VehicleRecord>();
        public List<MileageEntry> MileageEntries { get; } = new List<MileageEntry>();
        public List<ExpenseRecord> Expenses { get; } = new List<ExpenseRecord>();
        public List<string> AssetTypes { get; } = new List<string>();
        public List<AssetRecord> Assets { get; } = new List<AssetRecord>();
        public List<string> Log { get; } = new List<string>();
        public List<ChatSubscriber> Subscribers { get; } = new List<ChatSubscriber>();

        int lastId = 100;

        /// <summary>A new record ID, unique across all collections.</summary>
        public int NextId() => ++lastId;

        public static ServerState Seed(string chatAuth)
        {
            var s = new ServerState { ChatAuth = chatAuth };
            var now = DateTime.Now;
            var today = now.Date;

            s.AddUser(new UserAccount { UserName = "jdoe", Password = "Passw0rd!", IxLocation = "1", Name = "John Doe", CellPhone = "5550101", Email = "jdoe@example.com", Extension = "101", Division = "Field" },
                ("CreateJob", "3"), ("Role", "Technician"));
            s.AddUser(new UserAccount { UserName = "asmith", Password = "Secret#2", IxLocation = "2", Name = "Anna Smith", CellPhone = "5550102", Email = "asmith@example.com", Extension = "102", Division = "Office" },
                ("CreateJob", "1"));
            s.Subscribers.Add(new ChatSubscriber { Name = "John Doe", PhoneNumber = "5550101", Email = "jdoe@example.com", Status = "Unavailable" });
            s.Subscribers.Add(new ChatSubscriber { Name = "Anna Smith", PhoneNumber = "5550102", Email = "asmith@example.com", Status = "Available" });
            s.Subscribers.Add(new ChatSubscriber { Name = "Bob Jones", PhoneNumber = "5550103", Email = "bjones@example.com", Status = "Available" });
            s.Subscribers.Add(new ChatSubscriber { Name = "Carol White", PhoneNumber = "5550104", Email = "cwhite@example.com", Status = "Unavailable" });

            var roof = s.AddCustomer("Acme Corp", 40.7130, -74.0050, "Acme maintenance", ("Roof repair", 1200, 300, 10), ("Boiler service", 450, 0, 4));
            var boiler = s.Jobs.Last().ID;
            var framing = s.AddCustomer("Birch Builders", 40.7300, -73.9950, "Birch new build", ("Framing", 8000, 2500, 60));
            s.AddCustomer("Cedar Holdings", 41.7600, -72.6800, "Cedar grounds", ("Fence install", 2200, 0, 16));

            s.AddEntry("jdoe", roof, "Acme Corp", today.AddDays(-1).AddHours(8), 4, "Replaced damaged shingles", "30 min", "20 shingles, roofing nails");
            s.AddEntry("jdoe", boiler, "Acme Corp", today.AddDays(-2).AddHours(13), 3, "Annual boiler service", "", "");
            s.AddEntry("asmith", roof, "Acme Corp", today.AddDays(-1).AddHours(13), 2, "Sealed flashing", "", "Tar paper roll");
            s.AddEntry("asmith", framing, "Birch Builders", today.AddDays(-3).AddHours(9), 6, "Framed east wall", "45 min", "40 2x4 studs");

            // Closed time-clock punches this week for jdoe: a day's work on up to three past days of
            // the week, or, early on its first day, one short punch earlier today.
            var weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            for (var day = (today.AddDays(-3) > weekStart ? today.AddDays(-3) : weekStart); day < today; day = day.AddDays(1))
                s.TimePunches.Add(new TimePunch { ID = s.NextId(), UserName = "jdoe", In = day.AddHours(8), Out = day.AddHours(16.5), PunchinSource = "3" });
            if (s.TimePunches.Count == 0)
                s.TimePunches.Add(new TimePunch { ID = s.NextId(), UserName = "jdoe", In = today + (now - today) / 4, Out = today + (now - today) / 2, PunchinSource = "3" });

            s.Vehicles.Add(new VehicleRecord { ID = 1, Description = "Truck 12", Odometer = 48750, PersonalUseFlag = false });
            s.Vehicles.Add(new VehicleRecord { ID = 2, Description = "Van 7", Odometer = 15320, PersonalUseFlag = true });

            s.AssetTypes.AddRange(new[] { "Generator", "Ladder" });
            s.Assets.Add(new AssetRecord { ID = s.NextId(), AssetType = "Generator", Description = "Generator G-1", Customer = "Acme Corp", Location = "Yard", TaskID = roof, TaskDescription = "Roof repair" });
            s.Assets.Add(new AssetRecord { ID = s.NextId(), AssetType = "Generator", Description = "Generator G-2", Customer = "Birch Builders", Location = "Shed" });
            s.Assets.Add(new AssetRecord { ID = s.NextId(), AssetType = "Ladder", Description = "Ladder L-1", Customer = "Acme Corp", Location = "Truck" });

            s.Vendors.Add(new VendorRecord { NameID = s.NextId(), Name = "Main Street Hardware", Position = new GeoPoint(40.7135, -74.0040) });
            s.Vendors.Add(new VendorRecord { NameID = s.NextId(), Name = "Quick Fuel", Position = new GeoPoint(40.7290, -73.9960) });
            s.Vendors.Add(new VendorRecord { NameID = s.NextId(), Name = "Far Away Supply", Position = new GeoPoint(41.7700, -72.6700) });
            return s;
        }

        void AddUser(UserAccount user, params (string Type, string Value)[] claims)
        {
            foreach (var claim in claims)
                user.Claims[claim.Type] = claim.Value;
            Users[user.UserName] = user;
        }

        /// <summary>Adds a customer at one location with one project and its jobs; answers the first job's ID.</summary>
        int AddCustomer(string name, double lat, double lng, string project, params (string Description, double Bid, double Cost, double Hours)[] jobs)
        {
            var customer = new CustomerRecord { NameID = NextId(), Name = name };
            customer.Locations.Add(new GeoPoint(lat, lng));
            Customers.Add(customer);
            var p = new ProjectRecord { ID = NextId(), NameID = customer.NameID, Description = project };
            Projects.Add(p);
            foreach (var job in jobs)
                Jobs.Add(new JobRecord { ID = NextId(), ProjectID = p.ID, ShortDescription = job.Description, BidAmount = job.Bid, ActualCost = job.Cost, HoursToCompletion = job.Hours });
            return Jobs.First(j => j.ProjectID == p.ID).ID;
        }

        void AddEntry(string user, int jobId, string customer, DateTime start, double hours, string workDone, string lunch, string materials)
        {
            TaskEntries.Add(new TaskEntry
            {
                ID = NextId(), UserName = user, TaskID = jobId, Customer = customer, TaskDescription = Jobs.First(j => j.ID == jobId).ShortDescription,
                StartTime = start, EndTime = start.AddHours(hours), WorkDone = workDone, Lunch = lunch, Materials = materials
            });
        }
    }
}
