// The stand-in backend's state: held in memory, seeded from seed.json, changed by the API routes and the loopback
// test routes, back to the seed on POST /test/reset, forgotten at exit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Backend;

public record Section(string? Name, string? Title, string? Content, bool Enabled);
public record Template(int Id, int Category, string TemplateType, string Name, string Language, List<Section> Sections);
public record NamedItem(int Id, string Name, string Alias);
public record NewsItem(int Id, string Message, string Language, DateTime PublicAt);
public record Coupon(string Code, int Days);
public record Eligibilities(bool ToGetPersonalStudio, bool ToCreateWorkspace);
public record SeedAccount(string Uuid, string Account, string Password, string Email, string Nickname, string Language, DateTime CreatedAt);
public record Seed(SeedAccount Account, int BundleId, string BundleName, int QuotaAllowanceSeconds, int SummaryQuotaCount,
    int SummaryTemplateQuotaCount, Eligibilities Eligibilities, JsonObject AppVersion, List<Coupon> Coupons,
    List<NewsItem> News, List<NamedItem> SummaryRoles, List<NamedItem> SummaryPurposes, List<Template> SummaryTemplates);

/// <summary>One line of a transcript or translation file, as the client's SpeechSegment reads it.</summary>
public record Sentence(double StartTime, double EndTime, string SpeakerId, string Text);

public record Workspace(string Alias, string Name, bool IsOwner, bool BidirectionalTranscript);

public class CustomTemplate
{
    public int Id;
    public string Space = "";
    public int? SummaryTemplateId;
    public string Name = "";
    public bool IsFavorite;
    public List<Section> Sections = [];
}

public class UploadFile
{
    public int Id;
    public string FileName = "";
    public readonly SortedDictionary<int, byte[]> Chunks = [];
    public string? DownloadLink;
    public DateTime CreatedAt = DateTime.UtcNow;
}

/// <summary>A transcript, summary or translation: made in the background, Pending → Processing → Finished (or Failed).</summary>
public class Job
{
    public int Id;
    public int Status;
    public DateTime CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow;
    public string? DownloadLink;
    public bool? FeedbackSentiment;
    public string? FeedbackComment;
}

public class Transcript : Job
{
    public int? FileId;
    public List<Sentence> Content = [];
}

public class Summary : Job
{
    public bool IsPinned;
    public int? SummaryRoleId, SummaryPurposeId;
    public string Language = "", TemplateName = "", Topic = "";
    public List<Section> Sections = [];
    public bool SpeakerDialogue;
    public string Text = "";
}

public class Translation : Job
{
    public string Language = "";
    public List<Sentence> Content = [];
}

public class Meeting
{
    public int Id;
    public string Space = "";
    public string Name = "";
    public int Duration;
    public bool IsPublic;
    public DateTime CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow;
    public int? FileId;
    public int UploadMethod;
    public int Status;
    public string? DownloadLink;
    public readonly List<Transcript> Transcripts = [];
    public readonly List<Summary> Summaries = [];
    public readonly List<Translation> Translations = [];
}

public class State
{
    public const string Origin = "https://localhost";
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower
    };

    /// <summary>Taken around every read and change of the state.</summary>
    public readonly object Gate = new();
    private readonly string _seedPath;
    public Seed Seed = null!;
    public string Password = "", Nickname = "", Language = "";
    public string? Image;
    public int Level;
    public Eligibilities Eligibilities = null!;
    public JsonNode AppVersion = null!;
    public HashSet<string> AccessTokens = [], RefreshTokens = [], RedeemedCoupons = [];
    public List<Workspace> Workspaces = [];
    public List<Meeting> Meetings = [];
    public List<CustomTemplate> CustomTemplates = [];
    public Dictionary<int, UploadFile> Files = [];
    public Dictionary<string, byte[]> Blobs = [];
    public Dictionary<string, string> ShortLinks = [];
    public List<LiveSession> LiveSessions = [];
    public List<Failure> Failures = [];
    private int _nextId;

    public State(string seedPath)
    {
        _seedPath = seedPath;
        Reset();
    }

    public void Reset()
    {
        foreach (var session in LiveSessions)
        {
            session.Dispose();
        }
        Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(_seedPath), Json)!;
        (Password, Nickname, Language, Image, Level) = (Seed.Account.Password, Seed.Account.Nickname, Seed.Account.Language, null, 0);
        Eligibilities = Seed.Eligibilities;
        AppVersion = Seed.AppVersion.DeepClone();
        // Issued tokens stay valid: a reset between tests must not log out requests still in flight (see /test/revoke).
        RedeemedCoupons = [];
        (Workspaces, Meetings, CustomTemplates, Files, Blobs, ShortLinks, LiveSessions, Failures) = ([], [], [], [], [], [], [], []);
        _nextId = 0;
    }

    public int NextId() => ++_nextId;

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    public (string AccessToken, string RefreshToken) SignIn()
    {
        var tokens = (NewToken(), NewToken());
        AccessTokens.Add(tokens.Item1);
        RefreshTokens.Add(tokens.Item2);
        return tokens;
    }

    /// <summary>Stores bytes served without auth under /blob/... and gives their absolute download link.</summary>
    public string PutBlob(string path, byte[] bytes)
    {
        Blobs["/blob/" + path] = bytes;
        return Origin + "/blob/" + path;
    }

    public int UsedSeconds(string space) => Meetings.Where(m => m.Space == space).Sum(m => m.Duration);

    public int AvailableSeconds(string space) => Math.Max(0, Seed.QuotaAllowanceSeconds - UsedSeconds(space));

    /// <summary>Moves a job Pending → Processing → Finished over about three seconds; <paramref name="work"/> runs
    /// outside the lock and returns what to apply under it; a throw marks the job Failed. A transcript's meeting
    /// follows its status.</summary>
    public void Run(Job job, Meeting? follower, Func<Action> work)
    {
        void SetStatus(int status)
        {
            job.Status = status;
            job.UpdatedAt = DateTime.UtcNow;
            if (follower != null)
            {
                follower.Status = status;
                follower.UpdatedAt = job.UpdatedAt;
            }
        }

        lock (Gate) SetStatus(0);
        Task.Run(async () =>
        {
            var started = DateTime.UtcNow;
            await Task.Delay(1000);
            lock (Gate) SetStatus(1);
            Action? apply = null;
            try
            {
                apply = work();
            }
            catch (Exception exception)
            {
                Console.WriteLine($"Job {job.Id} failed: {exception.Message}");
            }
            var rest = TimeSpan.FromSeconds(3) - (DateTime.UtcNow - started);
            if (rest > TimeSpan.Zero)
            {
                await Task.Delay(rest);
            }
            lock (Gate)
            {
                apply?.Invoke();
                SetStatus(apply == null ? 3 : 2);
            }
        });
    }
}
