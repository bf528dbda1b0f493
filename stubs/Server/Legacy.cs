// Stand-in for the app's legacy business service (asmx style): one method per last path segment,
// parameters from the query (or the posted form), replies as one scalar XML element or as
// DataSet XML with an inline schema. A missing or unknown PWDToken fails with HTTP 500.
using System.Data;
using System.Globalization;
using System.Xml.Linq;

namespace MobileTime_vNext.StandIn
{
    /// <summary>
    /// Handle takes the method name from the last path segment, copies an uploaded ExpenseImage
    /// file into memory, reads each parameter from the form when the form has it and otherwise from
    /// the query, and then runs the call while holding a lock on the shared ServerState, so calls
    /// never interleave. Run resolves the PWDToken to a user name (GetToken and WriteLog skip that
    /// check), and that user scopes the punches, task entries and expenses the handlers read and
    /// change. Run also truncates the current time to whole seconds before dispatching, and an
    /// unknown method answers 404. The parameter helpers never fail: a missing parameter reads as
    /// an empty string, a non-integer gives a null Number, a non-number gives a Real of 0 and an
    /// unparsable date gives a null When, so a latitude and longitude both of 0 count as no
    /// position. Handlers answer through Scalar, Long and Bool for single values, or through Rows
    /// for tables.
    /// </summary>
    class LegacyCall
    {
        static readonly Type Int = typeof(int), Str = typeof(string), Time = typeof(DateTime), Dbl = typeof(double);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        const double NearKm = 25;

        readonly ServerState s;
        readonly Func<string, string> param;
        readonly byte[] upload;
        string user;

        LegacyCall(ServerState state, Func<string, string> param, byte[] upload)
        {
            s = state;
            this.param = param;
            this.upload = upload;
        }

        public static async Task<IResult> Handle(HttpContext context, ServerState state)
        {
            var method = context.Request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries).Last();
            var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
            byte[] upload = null;
            var file = form?.Files.GetFile("ExpenseImage");
            if (file != null)
            {
                using var buffer = new MemoryStream();
                await file.CopyToAsync(buffer);
                upload = buffer.ToArray();
            }
            var call = new LegacyCall(state, name => form != null && form.ContainsKey(name) ? form[name].ToString() : context.Request.Query[name].ToString(), upload);
            lock (state)
                return call.Run(method);
        }

        IResult Run(string method)
        {
            if (method != "GetToken" && method != "WriteLog" && !s.Tokens.TryGetValue(P("PWDToken"), out user))
                return Results.Text("System.Web.Services.Protocols.SoapException: the PWDToken is missing or not valid.", "text/plain", statusCode: 500);
            var now = DateTime.Now;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            switch (method)
            {
                case "GetToken": return GetToken();
                case "GetPunchinTime": return Scalar("dateTime", OpenPunch()?.In.ToString("s", Inv) ?? "");
                case "GetPunchinStatus": return PunchinStatus(now);
                case "PunchInTime":
                    if (OpenPunch() != null) return Long(-1);
                    var punch = new TimePunch { ID = s.NextId(), UserName = user, In = When("ActionDateTime") ?? now, PunchinSource = P("PunchinSource") };
                    s.TimePunches.Add(punch);
                    return Long(punch.ID);
                case "PunchOutTime":
                    var open = OpenPunch();
                    if (open == null) return Long(-1);
                    open.Out = When("ActionDateTime") ?? now;
                    return Long(open.ID);
                case "PunchInTask": return PunchInTask(now);
                case "PunchOutTask": return PunchOutTask(now);
                case "SearchTasks": return SearchTasks();
                case "DeleteTask": return Bool(s.TaskEntries.RemoveAll(e => e.UserName == user && e.ID == Number("ID")) > 0);
                case "GetMaterialsByTask":
                    return Rows(s.TaskEntries.Where(e => e.TaskID == Number("TaskID") && e.Materials != "").OrderBy(e => e.ID).Select(e => new object[] { e.ID, e.Materials, e.UserName }),
                        ("ID", Int), ("Materials", Str), ("UserID", Str));
                case "GetCustomers": return Names(s.Customers.Select(c => (c.NameID, c.Name, (IEnumerable<GeoPoint>)c.Locations)), P("Name"));
                case "CreateLocation":
                    var located = Customer(P("Customer"));
                    located?.Locations.Add(new GeoPoint(Real("Lat"), Real("Lng")));
                    return Bool(located != null);
                case "GetJobs": return GetJobs();
                case "CreateProject": return CreateProject();
                case "CreateTask":
                    var project = s.Projects.FirstOrDefault(p => p.ID == Number("ProjectID"));
                    if (project == null) return Scalar("int", "-1");
                    var job = new JobRecord { ID = s.NextId(), ProjectID = project.ID, ShortDescription = P("Description") };
                    s.Jobs.Add(job);
                    return Scalar("int", job.ID.ToString(Inv));
                case "GetVendors":
                    return Names(s.Vendors.Select(v => (v.NameID, v.Name, v.Position == null ? Enumerable.Empty<GeoPoint>() : new[] { v.Position })), P("Filter"));
                case "CreateVendor": return CreateVendor();
                case "GetVehicles":
                    return Rows(s.Vehicles.OrderBy(v => v.ID).Select(v => new object[] { v.ID, v.Description, v.Odometer, v.PersonalUseFlag }),
                        ("ID", Int), ("Description", Str), ("Odometer", Int), ("PersonalUseFlag", typeof(bool)));
                case "GetVehicleMileage": return Scalar("int", (Vehicle(Number("ID"))?.Odometer ?? -1).ToString(Inv));
                case "SaveVehicleMileage":
                    var vehicle = Vehicle(Number("ID"));
                    return Bool(vehicle != null && SaveMileage(vehicle, vehicle.Odometer, Number("Odometer"), P("Reimburse"), now));
                case "SaveVehicleMileagev2":
                    var v2 = Vehicle(Number("VehicleID"));
                    return Bool(v2 != null && SaveMileage(v2, Number("StartingOdometer"), Number("EndingOdometer"), "", now));
                case "CreateExpense": return CreateExpense();
                case "DeleteExpense":
                    var id = Number("ExpenseID");
                    return Long(s.Expenses.RemoveAll(e => e.UserName == user && e.ID == id) > 0 ? id.Value : -1);
                case "UploadExpenseImage":
                    var expense = s.Expenses.FirstOrDefault(e => e.UserName == user && e.ID == Number("ExpenseID"));
                    var image = upload != null && (Starts(upload, 0xFF, 0xD8, 0xFF) || Starts(upload, 0x89, 0x50, 0x4E, 0x47));
                    if (expense != null && image) expense.Image = upload;
                    return Bool(expense != null && image);
                case "WriteLog":
                    var trace = P("StackTrace") == "" ? "" : " | " + P("StackTrace");
                    s.Log.Add($"{now:s} {P("Kind")} {P("Level")} {P("Logger")} [{P("UserName")}] {P("Message")}{trace}");
                    Console.WriteLine("Log: " + s.Log.Last());
                    return Bool(true);
                case "ReturnAssetTypes": return Rows(s.AssetTypes.Select(t => new object[] { t }), ("AssetType", Str));
                case "ReturnAssets":
                    return Rows(s.Assets.Where(a => a.AssetType == P("AssetType")).OrderBy(a => a.Description)
                        .Select(a => new object[] { a.ID, a.Description, a.Customer, a.Location, a.TaskDescription, a.TaskID }),
                        ("ID", Int), ("Description", Str), ("Customer", Str), ("Location", Str), ("TaskDescription", Str), ("TaskID", Int));
                case "UpdateAssetLocationV2": return UpdateAsset();
                default: return Results.Text("Unknown web method " + method + ".", "text/plain", statusCode: 404);
            }
        }

        IResult GetToken()
        {
            if (!s.Users.TryGetValue(P("UserName"), out var account) || account.Password != P("Password"))
                return Scalar("string", "");
            var token = Guid.NewGuid().ToString("N");
            s.Tokens[token] = account.UserName;
            return Scalar("string", token);
        }

        IResult PunchinStatus(DateTime now)
        {
            var account = s.Users[user];
            account.LastLng = Real("Lng");
            account.LastLat = Real("Lat");
            var punches = s.TimePunches.Where(p => p.UserName == user).ToList();
            var open = OpenPunch();
            var entry = OpenEntry();
            DateTime? last = punches.Count == 0 ? null : punches.Max(p => p.Out ?? p.In);
            var weekStart = now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7));
            var hours = punches.Sum(p => Math.Max(0, ((p.Out ?? now) - (p.In < weekStart ? weekStart : p.In)).TotalHours));
            var row = new object[]
            {
                account.Extension, account.Name, account.CellPhone, open != null ? 1 : 3, account.Division, last,
                entry?.TaskDescription ?? "", entry?.TaskID ?? -1, entry?.Customer ?? "", entry?.StartTime,
                open != null ? (int)(now - open.In).TotalMinutes : 0, Math.Round((decimal)hours, 2)
            };
            return Rows(new[] { row }, ("Extension", Str), ("Name", Str), ("CellPhone", Str), ("WorkStatus", Int), ("Division", Str), ("StatusDateTime", Time),
                ("TaskDescription", Str), ("TaskID", Int), ("Customer", Str), ("TaskPunchInDateTime", Time), ("PunchedInMinutes", Int), ("WeeklyHoursWorked", typeof(decimal)));
        }

        IResult PunchInTask(DateTime now)
        {
            var job = s.Jobs.FirstOrDefault(j => j.ID == Number("TaskID"));
            if (OpenEntry() != null || job == null)
                return Long(-1);
            var entry = new TaskEntry
            {
                ID = s.NextId(), UserName = user, TaskID = job.ID, Customer = P("CustomerName"), TaskDescription = P("TaskDescription"),
                StartTime = When("ActionDateTime") ?? now
            };
            s.TaskEntries.Add(entry);
            return Long(entry.ID);
        }

        IResult PunchOutTask(DateTime now)
        {
            var entry = P("TimeID") == "" ? OpenEntry() : s.TaskEntries.FirstOrDefault(e => e.UserName == user && e.ID == Number("TimeID"));
            if (entry == null)
                return Long(-1);
            entry.StartTime = When("StartTime") ?? entry.StartTime;
            entry.EndTime = When("EndTime") ?? now;
            entry.WorkDone = P("WorkDone");
            entry.Materials = P("Materials");
            entry.Lunch = P("Lunch");
            return Long(entry.ID);
        }

        IResult SearchTasks()
        {
            var found = DateTime.TryParseExact(P("SearchDate"), "yyyy-MM-dd", Inv, DateTimeStyles.None, out var day);
            return Rows(s.TaskEntries.Where(e => found && e.UserName == user && e.StartTime.Date == day).OrderBy(e => e.StartTime)
                .Select(e => new object[] { e.ID, e.TaskID, e.StartTime, e.EndTime, e.TaskDescription, e.WorkDone, e.Customer, e.Lunch, e.Materials }),
                ("ID", Int), ("TaskID", Int), ("StartTime", Time), ("EndTime", Time), ("TaskDescription", Str), ("WorkDone", Str), ("Customer", Str), ("Lunch", Str), ("Materials", Str));
        }

        /// <summary>NameID and Name rows filtered by name (contains), and, when a position is given, within NearKm of it, nearest first.</summary>
        IResult Names(IEnumerable<(int NameID, string Name, IEnumerable<GeoPoint> Points)> items, string filter)
        {
            double lng = Real("Lng"), lat = Real("Lat");
            var named = items.Where(i => filter == "" || i.Name.Contains(filter, StringComparison.OrdinalIgnoreCase));
            var listed = lng == 0 && lat == 0
                ? named.OrderBy(i => i.Name)
                : named.Select(i => (Item: i, Km: i.Points.Select(p => Km(lat, lng, p.Lat, p.Lng)).DefaultIfEmpty(double.MaxValue).Min()))
                    .Where(x => x.Km <= NearKm).OrderBy(x => x.Km).Select(x => x.Item);
            return Rows(listed.Select(i => new object[] { i.NameID, i.Name }), ("NameID", Int), ("Name", Str));
        }

        IResult GetJobs()
        {
            var customer = Customer(P("Customer"));
            long? projectId = P("ProjectID") == "" ? null : Number("ProjectID") ?? -1;
            var description = P("Description");
            var projects = s.Projects.Where(p => customer != null && p.NameID == customer.NameID && (projectId == null || p.ID == projectId)).Select(p => p.ID).ToList();
            return Rows(s.Jobs.Where(j => projects.Contains(j.ProjectID) && (description == "" || j.ShortDescription.Contains(description, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(j => j.ID).Select(j => new object[] { j.ID, j.ShortDescription, j.BidAmount, j.ActualCost, j.HoursToCompletion }),
                ("ID", Int), ("ShortDescription", Str), ("BidAmount", Dbl), ("ActualCost", Dbl), ("HoursToCompletion", Dbl));
        }

        IResult CreateProject()
        {
            var customer = Customer(P("CustomerName"));
            if (customer == null || P("Description") == "")
                return Long(-1);
            var project = new ProjectRecord { ID = s.NextId(), NameID = customer.NameID, Description = P("Description") };
            s.Projects.Add(project);
            return Long(project.ID);
        }

        IResult CreateVendor()
        {
            if (P("Name") == "")
                return Long(-1);
            double lng = Real("Lng"), lat = Real("Lat");
            var vendor = new VendorRecord { NameID = s.NextId(), Name = P("Name"), Position = lng == 0 && lat == 0 ? null : new GeoPoint(lat, lng) };
            s.Vendors.Add(vendor);
            return Long(vendor.NameID);
        }

        bool SaveMileage(VehicleRecord vehicle, long? start, long? end, string reimburse, DateTime now)
        {
            if (start == null || end == null || end < start)
                return false;
            s.MileageEntries.Add(new MileageEntry
            {
                ID = s.NextId(), UserName = user, VehicleID = vehicle.ID, StartOdometer = (int)start, EndOdometer = (int)end, Location = P("Location"), Reimburse = reimburse, Time = now
            });
            vehicle.Odometer = (int)end;
            return true;
        }

        IResult CreateExpense()
        {
            var taskId = Number("TaskID") ?? -1;
            var type = Number("ExpenseType") ?? 0;
            if (type < 1 || type > 3 || (taskId != 0 && !s.Jobs.Any(j => j.ID == taskId)))
                return Long(-1);
            var expense = new ExpenseRecord
            {
                ID = s.NextId(), UserName = user, TaskID = taskId, VendorName = P("VendorName"), VendorInvoiceNbr = P("VendorInvoiceNbr"),
                ReceiptAmt = Real("ReceiptAmt"), Gallons = Real("Gallons"), Mileage = (int)(Number("Mileage") ?? 0), ExpenseType = (int)type
            };
            s.Expenses.Add(expense);
            return Long(expense.ID);
        }

        IResult UpdateAsset()
        {
            var asset = s.Assets.FirstOrDefault(a => a.ID == Number("ID"));
            long nameId = Number("NameID") ?? 0, jobId = Number("JobID") ?? 0;
            var customer = s.Customers.FirstOrDefault(c => c.NameID == nameId);
            var job = s.Jobs.FirstOrDefault(j => j.ID == jobId);
            if (asset == null || P("Location") == "" || (nameId > 0 && customer == null) || (jobId > 0 && job == null))
                return Bool(false);
            asset.Location = P("Location");
            if (nameId > 0)
                asset.Customer = customer.Name;
            if (jobId > 0)
            {
                asset.TaskID = job.ID;
                asset.TaskDescription = job.ShortDescription;
            }
            return Bool(true);
        }

        string P(string name) => param(name) ?? "";

        long? Number(string name) => long.TryParse(P(name), NumberStyles.Integer, Inv, out var value) ? value : null;

        double Real(string name) => double.TryParse(P(name), NumberStyles.Float, Inv, out var value) ? value : 0;

        DateTime? When(string name) => DateTime.TryParse(P(name), Inv, DateTimeStyles.None, out var value) ? value : null;

        TimePunch OpenPunch() => s.TimePunches.FirstOrDefault(p => p.UserName == user && p.Out == null);

        TaskEntry OpenEntry() => s.TaskEntries.FirstOrDefault(e => e.UserName == user && e.EndTime == null);

        CustomerRecord Customer(string name) => s.Customers.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));

        VehicleRecord Vehicle(long? id) => s.Vehicles.FirstOrDefault(v => v.ID == id);

        static bool Starts(byte[] bytes, params byte[] magic) => bytes.Length >= magic.Length && bytes.Take(magic.Length).SequenceEqual(magic);

        static double Km(double lat1, double lng1, double lat2, double lng2)
        {
            double rad = Math.PI / 180, dLat = (lat2 - lat1) * rad, dLng = (lng2 - lng1) * rad;
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Sqrt(a));
        }

        static IResult Scalar(string element, string text)
        {
            var xml = new XElement(XName.Get(element, "http://tempuri.org/"), text);
            return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xml.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        }

        static IResult Long(long value) => Scalar("long", value.ToString(Inv));

        static IResult Bool(bool value) => Scalar("boolean", value ? "true" : "false");

        /// <summary>A DataSet of one table with these typed columns, written with its inline schema; null cells are DBNull.</summary>
        static IResult Rows(IEnumerable<object[]> rows, params (string Name, Type Type)[] columns)
        {
            var table = new DataTable("Table");
            foreach (var column in columns)
            {
                var added = table.Columns.Add(column.Name, column.Type);
                if (column.Type == Time)
                    added.DateTimeMode = DataSetDateTime.Unspecified;
            }
            foreach (var row in rows)
                table.Rows.Add(row.Select(v => v ?? DBNull.Value).ToArray());
            var set = new DataSet("NewDataSet");
            set.Tables.Add(table);
            using var writer = new StringWriter(Inv);
            set.WriteXml(writer, XmlWriteMode.WriteSchema);
            return Results.Text(writer.ToString(), "text/xml; charset=utf-8");
        }
    }
}
