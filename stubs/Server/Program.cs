// Stand-in for the app's web service (AppConstants.ApiUrl), which can't be had here. The app posts
// its request XML (Funcs/XmlFuncs) to POST /api and reads the reply as
// <seanswer><errvalue>N</errvalue><result>...</result></seanswer>. Accounts, their devices and
// their uploaded assessments are kept in memory and are gone when the program stops.
//
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
//
// Requests: root serequest, the act in <act>.
//   r   sign-up: name, surname, company, taxcode, email, password, companycode, vat.
//   lp  first login: user (the email), code (the password), kdev (empty), deviceid. Issues the
//       device a key and an app code, and writes to standard output the line kdev;email;capp that
//       the device's QR code holds, from which a second device logs in (act a) sharing the key.
//   l   start-up check, a QR login, u upload, d download: user, code (the app code), kdev,
//       deviceid; u adds culture and valutazione, d adds culture and startdate.
// Replies: result holds kdev, capp, dname, rsoc for lp, l and a; valutazioni/valutazione for d;
// nothing for r and u.
// errvalue: 0 done; 8 the email has an account already (r); -1 unknown email; -2 wrong password
// (lp) or wrong app code for that device key; -5 a device key the account doesn't have; -4 a
// request it can't read (not XML, unknown act, a value missing or of the wrong form). -3 (account
// disabled) and -6 (not confirmed) are never answered: an account is active once signed up.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

var builder = WebApplication.CreateBuilder(args);
// Keep standard output for the QR lines and the "Now listening on" line.
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
// An assessment carries its photos in base64.
builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = 256L * 1024 * 1024);
var app = builder.Build();
var service = new Service();

app.MapPost("/api", async (HttpRequest request) =>
{
    using var reader = new StreamReader(request.Body, Encoding.UTF8);
    string body = await reader.ReadToEndAsync();
    return Results.Text(Service.ToText(service.Handle(body)), "text/xml", Encoding.UTF8);
});

app.Run();

record Device(string Kdev, string Capp, string Name);

record Account(string Name, string Surname, string Company, string TaxCode, string Email, string Password, string CompanyCode, string Vat)
{
    public List<Device> Devices { get; } = new();
    /// <summary>Uploaded assessments, as valutazione elements with decimals in invariant form.</summary>
    public List<XElement> Evals { get; } = new();
}

/// <summary>A refusal with its errvalue.</summary>
class Refused(int code) : Exception
{
    public int Code => code;
}

class Service
{
    // The child names DwnEvals reads, by kind of value.
    static readonly string[] Texts = { "guid", "Titolo", "Luogo", "GeneralDesc", "NomeLav", "CognomeLav", "Ruolo" };
    static readonly string[] Integers = { "Settore", "YExp", "A1", "A2", "A3", "B1", "B2", "B3", "C1", "C2", "C3", "C4", "C5", "C6", "C7", "C8", "C9", "C10", "C11", "D1", "D2", "D3" };
    static readonly string[] Decimals = { "Latitudine", "Longitudine", "csri" };

    readonly Dictionary<string, Account> accounts = new(StringComparer.OrdinalIgnoreCase);
    readonly object gate = new();

    /// <summary>Reads one request and answers it.</summary>
    public XElement Handle(string body)
    {
        try
        {
            XElement request = Parse(body);
            lock (gate)
            {
                return Need(request, "act") switch
                {
                    "r" => SignUp(request),
                    "lp" => FirstLogin(request),
                    "l" or "a" => Check(request),
                    "u" => Upload(request),
                    "d" => Download(request),
                    _ => Answer(-4),
                };
            }
        }
        catch (Refused refused)
        {
            return Answer(refused.Code);
        }
        catch (Exception ex) when (ex is XmlException or FormatException or OverflowException or CultureNotFoundException)
        {
            return Answer(-4);
        }
    }

    XElement SignUp(XElement request)
    {
        var account = new Account(Need(request, "name"), Need(request, "surname"), Need(request, "company"), Need(request, "taxcode"),
            Need(request, "email"), Need(request, "password"), Need(request, "companycode"), Need(request, "vat"));
        if (account.Email == "" || account.Password == "")
        {
            return Answer(-4);
        }
        return Answer(accounts.TryAdd(account.Email, account) ? 0 : 8);
    }

    XElement FirstLogin(XElement request)
    {
        Account account = FindAccount(request);
        if (account.Password != Need(request, "code"))
        {
            throw new Refused(-2);
        }
        string deviceId = (string?)request.Element("deviceid") ?? "";
        var device = new Device(NewCode(16), NewCode(8), deviceId == "" ? "Device " + (account.Devices.Count + 1) : "Device " + deviceId);
        account.Devices.Add(device);
        Console.WriteLine($"{device.Kdev};{account.Email};{device.Capp}");
        return DeviceAnswer(account, device);
    }

    XElement Check(XElement request)
    {
        var (account, device) = Authenticate(request);
        return DeviceAnswer(account, device);
    }

    /// <summary>Stores the assessment, replacing the account's one with the same guid.</summary>
    XElement Upload(XElement request)
    {
        var (account, _) = Authenticate(request);
        XElement eval = Rewrite(Child(request, "valutazione"), Culture(request), CultureInfo.InvariantCulture);
        string guid = Need(eval, "guid");
        if (guid == "")
        {
            return Answer(-4);
        }
        int index = account.Evals.FindIndex(e => Need(e, "guid") == guid);
        if (index >= 0)
        {
            account.Evals[index] = eval;
        }
        else
        {
            account.Evals.Add(eval);
        }
        return Answer(0);
    }

    /// <summary>The account's assessments saved on or after the start date, photos included.</summary>
    XElement Download(XElement request)
    {
        var (account, _) = Authenticate(request);
        CultureInfo culture = Culture(request);
        DateTime start = ParseDate(Need(request, "startdate"));
        return Answer(0, new XElement("valutazioni",
            account.Evals.Where(e => ParseDate(Need(e, "DataSalvataggio")) >= start)
                         .Select(e => Rewrite(e, CultureInfo.InvariantCulture, culture))));
    }

    Account FindAccount(XElement request)
    {
        return accounts.TryGetValue(Need(request, "user"), out Account? account) ? account : throw new Refused(-1);
    }

    /// <summary>The account by email, its device by key, and the device's app code.</summary>
    (Account, Device) Authenticate(XElement request)
    {
        Account account = FindAccount(request);
        string kdev = Need(request, "kdev");
        Device device = account.Devices.FirstOrDefault(d => d.Kdev == kdev) ?? throw new Refused(-5);
        if (device.Capp != Need(request, "code"))
        {
            throw new Refused(-2);
        }
        return (account, device);
    }

    static XElement DeviceAnswer(Account account, Device device)
    {
        return Answer(0,
            new XElement("kdev", device.Kdev),
            new XElement("capp", device.Capp),
            new XElement("dname", device.Name),
            new XElement("rsoc", account.Company));
    }

    /// <summary>
    /// A copy of a valutazione with only the fields DwnEvals reads, each checked, and the
    /// decimals read in one culture and written in the other (DwnEvals reads them with the
    /// device's culture).
    /// </summary>
    static XElement Rewrite(XElement eval, CultureInfo from, CultureInfo to)
    {
        var copy = new XElement("valutazione");
        foreach (string name in Texts)
        {
            copy.Add(new XElement(name, Need(eval, name)));
        }
        foreach (string name in Integers)
        {
            copy.Add(new XElement(name, int.Parse(Need(eval, name), NumberStyles.Integer, CultureInfo.InvariantCulture)));
        }
        foreach (string name in Decimals)
        {
            copy.Add(new XElement(name, double.Parse(Need(eval, name), NumberStyles.Float, from).ToString("R", to)));
        }
        copy.Add(new XElement("DataSalvataggio", FormatDate(ParseDate(Need(eval, "DataSalvataggio")))));
        copy.Add(new XElement("photos", Child(eval, "photos").Elements("photo").Select(photo =>
        {
            string image = Need(photo, "imgString");
            Convert.FromBase64String(image);
            return new XElement("photo",
                new XElement("idcat", int.Parse(Need(photo, "idcat"), NumberStyles.Integer, CultureInfo.InvariantCulture)),
                new XElement("numquest", int.Parse(Need(photo, "numquest"), NumberStyles.Integer, CultureInfo.InvariantCulture)),
                new XElement("imgString", image));
        })));
        return copy;
    }

    static XElement Answer(int error, params object[] result)
    {
        return new XElement("seanswer", new XElement("errvalue", error), new XElement("result", result));
    }

    static XElement Parse(string body)
    {
        using var reader = XmlReader.Create(new StringReader(body), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
        XElement request = XElement.Load(reader);
        return request.Name == "serequest" ? request : throw new FormatException("root is not serequest");
    }

    static XElement Child(XElement element, string name)
    {
        return element.Element(name) ?? throw new FormatException("no " + name);
    }

    static string Need(XElement element, string name)
    {
        return Child(element, name).Value;
    }

    static CultureInfo Culture(XElement request)
    {
        return CultureInfo.GetCultureInfo(Need(request, "culture"));
    }

    // Dates travel as ISO 8601 without a zone, the form the app writes and Convert.ToDateTime reads.
    static DateTime ParseDate(string text)
    {
        return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }

    static string FormatDate(DateTime date)
    {
        return date.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture);
    }

    static string NewCode(int length)
    {
        return RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", length);
    }

    /// <summary>The XML without a declaration, line breaks in values kept as references.</summary>
    public static string ToText(XElement element)
    {
        var settings = new XmlWriterSettings { OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize };
        using var text = new StringWriter(CultureInfo.InvariantCulture);
        using (var writer = XmlWriter.Create(text, settings))
        {
            element.Save(writer);
        }
        return text.ToString();
    }
}
