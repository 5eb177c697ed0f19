// Stand-in for the 8x8 recording-control API, which can't be had here. It answers
// PUT /api/tstats/rccontrol/{pause|resume}/{tenantId}/email/{email} over HTTPS on 127.0.0.1:443
// for {platformId}.8x8.com, with HTTP Basic credentials tenantId:token.
// Arguments: platformId tenantId token certificate.pem key.pem email...
// The emails are the agents on a recorded call; any other agent gets "not enabled".
using System.Security.Cryptography.X509Certificates;
using System.Text;

// Checks each PUT by host, then tenant and Basic header, then action, then listed email, keeping
// each listed agent's state in memory for the run; an unlisted agent still gets status 200, and
// every request is printed.
if (args.Length < 5)
{
    Console.Error.WriteLine("usage: RecordingControlApi platformId tenantId token certificate.pem key.pem [email ...]");
    return 2;
}
string platformId = args[0], tenantId = args[1], token = args[2];
var certificate = X509Certificate2.CreateFromPemFile(args[3], args[4]);
var recordedCalls = args.Skip(5).ToDictionary(email => email, email => "recording", StringComparer.OrdinalIgnoreCase);

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(System.Net.IPAddress.Loopback, 443, listen => listen.UseHttps(certificate)));
var app = builder.Build();

app.MapPut("/api/tstats/rccontrol/{action}/{tenant}/email/{email}", (HttpRequest request, string action, string tenant, string email) =>
{
    string expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes($"{tenantId}:{token}"));
    (int status, string message) answer;
    if (!request.Host.Host.Equals($"{platformId}.8x8.com", StringComparison.OrdinalIgnoreCase))
    {
        answer = (404, $"Unknown platform {request.Host.Host}");
    }
    else if (tenant != tenantId || request.Headers.Authorization != expected)
    {
        answer = (401, "Unauthorized");
    }
    else if (action != "pause" && action != "resume")
    {
        answer = (404, $"Unknown action {action}");
    }
    else if (!recordedCalls.ContainsKey(email))
    {
        answer = (200, $"Call recording could not be {action}d for {email}: recording control is not enabled for this call");
    }
    else
    {
        recordedCalls[email] = action == "pause" ? "paused" : "recording";
        answer = (200, $"Call recording for {email} is {recordedCalls[email]}");
    }
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} PUT {request.Host}{request.Path} -> {answer.status} {answer.message}");
    return Results.Text(answer.message, "text/plain", statusCode: answer.status);
});

app.MapFallback((HttpRequest request) =>
{
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.Method} {request.Host}{request.Path} -> 404");
    return Results.NotFound();
});

app.Run();
return 0;
