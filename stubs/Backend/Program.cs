// Stands in for AlbeMex's cloud backend, which can't be had here: the accounts API, the ink API, the web domain's
// document downloads, the short links, the blob storage of uploads and downloads, and the speech-recognition server of
// live transcripts (UDP on loopback instead of WebRTC, see Speech.cs). It serves https on 127.0.0.1:443 and [::1]:443
// with a self-signed certificate for localhost, written as PEM to $ALBEMEX_CERT_PEM (default
// /tmp/albemex-backend/localhost.pem, the key beside it as .key) for the clients' SSL_CERT_FILE. State in memory,
// seeded from seed.json. Sign-in stand-in: GET /login?from=albemex. Billing answers unpaid.
// Test routes (loopback only; the only way to change billing):
//   POST /test/reset                                   back to the seed (issued tokens stay valid)
//   POST /test/subscription {"level":n}
//   POST /test/workspaces {"alias","name","role":"owner"|"member","bidirectional_transcript":bool}
//   POST /test/app-version {the JSON GET /api/v2/app/version answers}
//   POST /test/revoke                                  forgets every access and refresh token
//   POST /test/eligibilities {"to_create_workspace":bool,"to_get_personal_studio":bool}
//   POST /test/fail {"path","status","count"}          the next count requests whose path ends so answer that status
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Backend;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var pemPath = Environment.GetEnvironmentVariable("ALBEMEX_CERT_PEM") is { Length: > 0 } path ? path : "/tmp/albemex-backend/localhost.pem";
var certificate = LoadOrCreateCertificate(pemPath);
var state = new State(Path.Combine(AppContext.BaseDirectory, "seed.json"));

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Limits.MaxRequestBodySize = null;
    kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate));
    if (Socket.OSSupportsIPv6)
    {
        kestrel.Listen(IPAddress.IPv6Loopback, 443, listen => listen.UseHttps(certificate));
    }
});
var app = builder.Build();
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"Backend listening on https://localhost (certificate {pemPath})"));

string[] openRoutes = ["/api/v2/app/version", "/api/v1/auth/login", "/api/v1/auth/refresh-token"];
app.Use(async (context, next) =>
{
    var requestPath = context.Request.Path.Value ?? "";
    if (requestPath.StartsWith("/test/") && !(context.Connection.RemoteIpAddress is { } address && IPAddress.IsLoopback(address)))
    {
        await Error(403, 403, "Test routes answer loopback only").ExecuteAsync(context);
        return;
    }
    Failure? failure;
    lock (state.Gate)
    {
        failure = state.Failures.Find(item => item.Count > 0 && requestPath.EndsWith(item.Path));
        if (failure != null) failure.Count--;
    }
    if (failure != null)
    {
        await Error(failure.Status, failure.Status, "Failure asked by a test").ExecuteAsync(context);
        return;
    }
    if (requestPath.StartsWith("/api/") && !openRoutes.Contains(requestPath))
    {
        bool known;
        lock (state.Gate) known = state.AccessTokens.Contains(context.Request.Cookies["access_token"] ?? "");
        if (!known)
        {
            await Error(401, 401, "Unauthorized").ExecuteAsync(context);
            return;
        }
    }
    await next(context);
});

// ---- Sign-in stand-in (accounts web domain) ----
app.MapGet("/login", () => Page(LoginForm("")));
app.MapPost("/login", async (HttpContext context) =>
{
    var form = await context.Request.ReadFormAsync();
    lock (state.Gate)
    {
        if (form["account"] != state.Seed.Account.Account || form["password"] != state.Password)
        {
            return Page(LoginForm("<p id=\"error\">Wrong account or password.</p>"));
        }
        var (accessToken, refreshToken) = state.SignIn();
        var callback = $"albemex://app/lobby?accessToken={accessToken}&refreshToken={refreshToken}";
        return Page($"<h1>Signed in</h1><p>Open AlbeMex with this link:</p><p><a id=\"callback\" href=\"{callback}\">{callback}</a></p>");
    }
});

// ---- Accounts API ----
app.MapPost("/api/v1/auth/login", async (HttpContext context) =>
{
    var body = await Read<LoginBody>(context);
    lock (state.Gate)
    {
        var account = state.Seed.Account;
        if (body?.Account != account.Account || body.Password != state.Password)
        {
            return Error(400, 101, "Wrong account or password");
        }
        var (accessToken, refreshToken) = state.SignIn();
        return Ok(new { uuid = account.Uuid, account = account.Account, access_token = accessToken, refresh_token = refreshToken, email = account.Email });
    }
});
app.MapPost("/api/v1/auth/logout", (HttpContext context) =>
{
    lock (state.Gate)
    {
        state.AccessTokens.Remove(context.Request.Cookies["access_token"] ?? "");
        state.RefreshTokens.Remove(context.Request.Cookies["refresh_token"] ?? "");
    }
    return Done();
});
app.MapPost("/api/v1/auth/refresh-token", (HttpContext context) =>
{
    lock (state.Gate)
    {
        var accessToken = "";
        if (state.RefreshTokens.Contains(context.Request.Cookies["refresh_token"] ?? ""))
        {
            accessToken = State.NewToken();
            state.AccessTokens.Add(accessToken);
        }
        return Results.Json(new { access_token = accessToken });
    }
});
app.MapPost("/api/v1/auth/change-password", async (HttpContext context) =>
{
    var body = await Read<ChangePasswordBody>(context);
    lock (state.Gate)
    {
        if (body?.OldPassword != state.Password)
        {
            return Error(400, 107, "Wrong current password");
        }
        if (string.IsNullOrEmpty(body.Password))
        {
            return Error(400, 400, "A new password is needed");
        }
        state.Password = body.Password;
        return Done();
    }
});
app.MapGet("/api/v1/user/{uuid}", (string uuid) =>
{
    lock (state.Gate)
    {
        var account = state.Seed.Account;
        return IsMe(uuid) ? Ok(new { uuid = account.Uuid, account = account.Account, email = account.Email, created_at = account.CreatedAt }) : NotFound();
    }
});
app.MapGet("/api/v1/user/{uuid}/info", (string uuid) =>
{
    lock (state.Gate) return IsMe(uuid) ? Ok(new { uuid = state.Seed.Account.Uuid, name = state.Nickname, image = state.Image, language = state.Language }) : NotFound();
});
app.MapPut("/api/v1/user/{uuid}/info", async (HttpContext context, string uuid) =>
{
    var body = await Read<UserInfoBody>(context);
    lock (state.Gate)
    {
        if (!IsMe(uuid))
        {
            return NotFound();
        }
        if (!string.IsNullOrEmpty(body?.Name))
        {
            state.Nickname = body.Name;
        }
        if (!string.IsNullOrEmpty(body?.Language))
        {
            state.Language = body.Language;
        }
        return Done();
    }
});
app.MapMethods("/api/v1/user/{uuid}/info/image", ["PATCH"], async (HttpContext context, string uuid) =>
{
    var image = context.Request.HasFormContentType ? (await context.Request.ReadFormAsync()).Files["image"] : null;
    if (image == null || !IsMe(uuid))
    {
        return Error(400, 400, "An image part is needed");
    }
    using var bytes = new MemoryStream();
    await image.CopyToAsync(bytes);
    lock (state.Gate)
    {
        state.Image = state.PutBlob($"avatars/{State.NewToken()}{SafeExtension(image.FileName)}", bytes.ToArray());
        return Done();
    }
});
app.MapDelete("/api/v1/user/{uuid}/info/image", (string uuid) =>
{
    lock (state.Gate)
    {
        state.Image = null;
        return IsMe(uuid) ? Done() : NotFound();
    }
});
app.MapGet("/api/v2/user/{uuid}/subscription", (string uuid) =>
{
    lock (state.Gate)
    {
        var expiredAt = state.Level > 0 ? DateTime.UtcNow.Date.AddYears(1) : DateTime.UtcNow.Date;
        return IsMe(uuid) ? Ok(new { level = state.Level, bundle_name = state.Seed.BundleName, expired_at = expiredAt }) : NotFound();
    }
});
app.MapPost("/api/v1/reurl", async (HttpContext context) =>
{
    var body = await Read<ReurlBody>(context);
    if (string.IsNullOrEmpty(body?.Uri))
    {
        return Error(400, 400, "A uri is needed");
    }
    lock (state.Gate)
    {
        var code = state.ShortLinks.FirstOrDefault(link => link.Value == body.Uri).Key ?? State.NewToken()[..8];
        state.ShortLinks[code] = body.Uri;
        return Results.Json(new { status = "success", shortness_name = "s/" + code, is_public = (bool?)null });
    }
});
app.MapGet("/s/{code}", (string code) =>
{
    lock (state.Gate) return state.ShortLinks.TryGetValue(code, out var target) ? Results.Redirect(target) : NotFound();
});
// The web domain's shared-meeting page: the meeting's transcript while it is public.
app.MapGet("/share/{id:int}", (int id) =>
{
    lock (state.Gate)
    {
        return state.Meetings.Find(meeting => meeting.Id == id) is { IsPublic: true } meeting
            ? Page($"<h1>{WebUtility.HtmlEncode(meeting.Name)}</h1>" + string.Concat((LatestTranscript(meeting)?.Content ?? [])
                .Select(sentence => $"<p>{WebUtility.HtmlEncode(sentence.SpeakerId)}: {WebUtility.HtmlEncode(sentence.Text)}</p>")))
            : Results.Content("Access denied", statusCode: 403);
    }
});
app.MapPost("/api/v1/coupon-receive", async (HttpContext context) =>
{
    var body = await Read<CouponBody>(context);
    lock (state.Gate)
    {
        var coupon = state.Seed.Coupons.Find(coupon => string.Equals(coupon.Code, body?.CouponNo, StringComparison.OrdinalIgnoreCase));
        if (coupon == null)
        {
            return Error(400, 825, "Coupon not found");
        }
        if (!state.RedeemedCoupons.Add(coupon.Code))
        {
            return Error(400, 824, "Coupon receipt limit reached");
        }
        return Results.Json(new
        {
            bundle_id = state.Seed.BundleId, bundle_name = state.Seed.BundleName, plan_level = state.Level, is_exchanged = true,
            status = "success", coupon_setting_type = 1, subscription_days = coupon.Days
        });
    }
});
app.MapGet("/api/v1/news", (string? language, int? page, string? order_by) =>
{
    lock (state.Gate)
    {
        var items = state.Seed.News.Where(item => string.IsNullOrEmpty(language) || item.Language == language).OrderBy(item => item.PublicAt).ToList();
        if (order_by != "asc")
        {
            items.Reverse();
        }
        var data = items.Skip((Math.Max(page ?? 1, 1) - 1) * 10).Take(10).Select(item => new
        {
            id = item.Id, bundle_name = state.Seed.BundleName, message = item.Message, language = item.Language, public_at = item.PublicAt
        });
        return Ok(new { data, total = items.Count });
    }
});
app.MapGet("/api/v2/app/version", () =>
{
    lock (state.Gate) return Results.Json(state.AppVersion);
});

// ---- Ink API: the personal routes under /api/v2, the workspace variants under /api/v2/enterprise/workspaces/{alias} ----
var personal = app.MapGroup("/api/v2");
var workspace = app.MapGroup("/api/v2/enterprise/workspaces/{alias}");
workspace.AddEndpointFilter(async (invocation, next) =>
{
    lock (state.Gate)
    {
        if (state.Workspaces.All(item => item.Alias != Space(invocation.HttpContext)))
        {
            return NotFound();
        }
    }
    return await next(invocation);
});
void Both(Action<IEndpointRouteBuilder> map)
{
    map(personal);
    map(workspace);
}

Both(group => group.MapGet("/quota", (HttpContext context) =>
{
    lock (state.Gate)
    {
        var space = Space(context);
        var owner = state.Workspaces.Find(item => item.Alias == space);
        var available = state.AvailableSeconds(space);
        return Ok(new
        {
            quota_seconds = available, total_quota_seconds = state.Seed.QuotaAllowanceSeconds, total_summary_quota_count = state.Seed.SummaryQuotaCount,
            used_seconds = state.UsedSeconds(space), used_member_count = 1, available_quota_seconds = available,
            is_owner = owner?.IsOwner ?? true, name = owner?.Name ?? state.Nickname
        });
    }
}));
personal.MapGet("/summary-roles", () => { lock (state.Gate) return Ok(state.Seed.SummaryRoles); });
personal.MapGet("/summary-purposes", () => { lock (state.Gate) return Ok(state.Seed.SummaryPurposes); });
Both(group => group.MapGet("/summary-templates", (int? category, string? language) =>
{
    lock (state.Gate)
    {
        return Ok(state.Seed.SummaryTemplates.Where(template =>
            (category == null || template.Category == category) && (string.IsNullOrEmpty(language) || template.Language == language)).ToList());
    }
}));
personal.MapGet("/summary-templates/{id:int}", (int id) =>
{
    lock (state.Gate) return state.Seed.SummaryTemplates.Find(template => template.Id == id) is { } found ? Ok(found) : NotFound();
});
Both(group => group.MapGet("/summary-templates/recommendations", (HttpContext context) =>
{
    lock (state.Gate)
    {
        var favorites = state.CustomTemplates.Where(custom => custom.Space == Space(context) && custom.IsFavorite)
            .Select(custom => new { name = custom.Name, summary_custom_template_id = (int?)custom.Id, summary_template_id = custom.SummaryTemplateId });
        var basics = state.Seed.SummaryTemplates
            .Select(template => new { name = template.Name, summary_custom_template_id = (int?)null, summary_template_id = (int?)template.Id });
        return Ok(favorites.Concat(basics).ToList());
    }
}));
Both(group => group.MapGet("/summary-custom-templates", (HttpContext context, bool? is_included_favorite) =>
{
    lock (state.Gate)
    {
        return Ok(state.CustomTemplates.Where(custom => custom.Space == Space(context) && (is_included_favorite != false || !custom.IsFavorite))
            .Select(CustomTemplateJson).ToList());
    }
}));
Both(group => group.MapGet("/summary-custom-templates/quota", (HttpContext context) =>
{
    lock (state.Gate)
    {
        return Ok(new
        {
            total_summary_template_quota_count = state.Seed.SummaryTemplateQuotaCount,
            used_summary_template_quota_count = state.CustomTemplates.Count(custom => custom.Space == Space(context) && !custom.IsFavorite)
        });
    }
}));
Both(group => group.MapGet("/summary-custom-templates/{id:int}", (HttpContext context, int id) =>
{
    lock (state.Gate) return FindCustomTemplate(context, id) is { } custom ? Ok(CustomTemplateJson(custom)) : NotFound();
}));
Both(group => group.MapPut("/summary-custom-templates", async (HttpContext context) =>
{
    var body = await Read<CreateCustomTemplateBody>(context);
    lock (state.Gate)
    {
        if (body == null)
        {
            return Error(400, 400, "A template is needed");
        }
        if (!body.IsFavorite && state.CustomTemplates.Count(custom => custom.Space == Space(context) && !custom.IsFavorite) >= state.Seed.SummaryTemplateQuotaCount)
        {
            return Error(400, 400, "Custom template quota reached");
        }
        var created = new CustomTemplate
        {
            Id = state.NextId(), Space = Space(context), SummaryTemplateId = body.SummaryTemplateId, Name = body.CustomTemplateName ?? "",
            IsFavorite = body.IsFavorite, Sections = body.Sections ?? []
        };
        state.CustomTemplates.Add(created);
        return Ok(CustomTemplateJson(created));
    }
}));
Both(group => group.MapPut("/summary-custom-templates/{id:int}", async (HttpContext context, int id) =>
{
    var body = await Read<UpdateCustomTemplateBody>(context);
    lock (state.Gate)
    {
        if (FindCustomTemplate(context, id) is not { } custom)
        {
            return NotFound();
        }
        custom.Name = body?.CustomTemplateName ?? custom.Name;
        custom.SummaryTemplateId = int.TryParse(body?.SummaryTemplateId, out var templateId) ? templateId : custom.SummaryTemplateId;
        custom.IsFavorite = body?.IsFavorite ?? custom.IsFavorite;
        custom.Sections = body?.Sections ?? custom.Sections;
        return Ok(CustomTemplateJson(custom));
    }
}));
Both(group => group.MapDelete("/summary-custom-templates/{id:int}", (HttpContext context, int id) =>
{
    lock (state.Gate) return FindCustomTemplate(context, id) is { } custom && state.CustomTemplates.Remove(custom) ? Done() : NotFound();
}));
personal.MapPut("/summary/{id:int}/feedback", async (HttpContext context, int id) =>
{
    var body = await Read<FeedbackBody>(context);
    lock (state.Gate)
    {
        if (state.Meetings.SelectMany(meeting => meeting.Summaries).FirstOrDefault(summary => summary.Id == id) is not { } found)
        {
            return NotFound();
        }
        (found.FeedbackSentiment, found.FeedbackComment) = (body?.Sentiment, body?.Comment);
        return Done();
    }
});

Both(group => group.MapGet("/meetings", (HttpContext context, int? page, int? page_size, string? name, int? status, string? start_date, string? end_date) =>
{
    var excluded = context.Request.Query["exclude_status_list"].Select(value => int.TryParse(value, out var number) ? number : -1).ToList();
    lock (state.Gate)
    {
        var meetings = state.Meetings.Where(meeting => meeting.Space == Space(context)
                && (string.IsNullOrEmpty(name) || meeting.Name.Contains(name, StringComparison.OrdinalIgnoreCase))
                && (status == null || meeting.Status == status) && !excluded.Contains(meeting.Status)
                && (!DateTime.TryParse(start_date, out var start) || meeting.CreatedAt.Date >= start)
                && (!DateTime.TryParse(end_date, out var end) || meeting.CreatedAt.Date <= end))
            .Reverse().ToList();
        var size = Math.Max(page_size ?? 10, 1);
        var data = meetings.Skip((Math.Max(page ?? 1, 1) - 1) * size).Take(size).Select(MeetingJson).ToList();
        return Ok(new { data, total = meetings.Count });
    }
}));
Both(group => group.MapPost("/meetings", async (HttpContext context) =>
{
    var body = await Read<CreateMeetingBody>(context);
    lock (state.Gate)
    {
        if (body == null)
        {
            return Error(400, 400, "A meeting is needed");
        }
        string? audio = null;
        if (body.FileId is int fileId && (!state.Files.TryGetValue(fileId, out var file) || (audio = file.DownloadLink) == null))
        {
            return Error(400, 400, $"File {fileId} is not uploaded");
        }
        var meeting = new Meeting
        {
            Id = state.NextId(), Space = Space(context), Duration = Math.Max(body.Duration, 0), FileId = body.FileId,
            UploadMethod = body.UploadMethod, DownloadLink = audio
        };
        meeting.Name = string.IsNullOrWhiteSpace(body.Name) ? $"Meeting {meeting.Id}" : body.Name;
        state.Meetings.Add(meeting);
        return Ok(MeetingJson(meeting));
    }
}));
Both(group => group.MapGet("/meetings/{id:int}", (HttpContext context, int id) =>
{
    lock (state.Gate) return FindMeeting(context, id) is { } meeting ? Ok(MeetingJson(meeting)) : NotFound();
}));
Both(group => group.MapDelete("/meetings/{id:int}", (HttpContext context, int id) =>
{
    lock (state.Gate) return FindMeeting(context, id) is { } meeting && state.Meetings.Remove(meeting) ? Results.NoContent() : NotFound();
}));
Both(group => group.MapMethods("/meetings/{id:int}/rename", ["PATCH"], async (HttpContext context, int id) =>
{
    var body = await Read<RenameBody>(context);
    lock (state.Gate)
    {
        if (FindMeeting(context, id) is not { } meeting)
        {
            return NotFound();
        }
        meeting.Name = string.IsNullOrWhiteSpace(body?.Name) ? meeting.Name : body.Name;
        meeting.UpdatedAt = DateTime.UtcNow;
        return Ok(MeetingJson(meeting));
    }
}));
personal.MapMethods("/meetings/{id:int}/public", ["PATCH"], async (int id, HttpContext context) =>
{
    var body = await Read<PublicBody>(context);
    lock (state.Gate)
    {
        if (state.Meetings.Find(meeting => meeting.Id == id) is not { } meeting)
        {
            return NotFound();
        }
        meeting.IsPublic = body?.IsPublic ?? meeting.IsPublic;
        return Ok(MeetingJson(meeting));
    }
});
personal.MapMethods("/meetings/{id:int}/increase-duration", ["PATCH"], async (int id, HttpContext context) =>
{
    var body = await Read<DurationBody>(context);
    lock (state.Gate)
    {
        if (state.Meetings.Find(meeting => meeting.Id == id) is not { } meeting)
        {
            return NotFound();
        }
        meeting.Duration = Math.Max(meeting.Duration, body?.Duration ?? 0);
        return Results.NoContent();
    }
});

Both(group => group.MapGet("/meetings/{id:int}/transcripts", (HttpContext context, int id) =>
{
    lock (state.Gate) return FindMeeting(context, id) is { } meeting ? Ok(meeting.Transcripts.AsEnumerable().Reverse().Select(TranscriptJson).ToList()) : NotFound();
}));
Both(group => group.MapGet("/meetings/{id:int}/transcripts/{transcriptId:int}", (HttpContext context, int id, int transcriptId) =>
{
    lock (state.Gate)
    {
        return FindMeeting(context, id)?.Transcripts.Find(transcript => transcript.Id == transcriptId) is { } found ? Ok(TranscriptJson(found)) : NotFound();
    }
}));
Both(group => group.MapPost("/meetings/{id:int}/transcripts", (HttpContext context, int id) =>
{
    lock (state.Gate)
    {
        if (FindMeeting(context, id) is not { } meeting)
        {
            return NotFound();
        }
        var transcript = new Transcript { Id = state.NextId(), FileId = meeting.FileId };
        meeting.Transcripts.Add(transcript);
        var audio = BlobOf(meeting.DownloadLink);
        state.Run(transcript, meeting, () =>
        {
            var (sentences, seconds) = SpeechDetector.TranscribeFile(audio ?? throw new InvalidOperationException($"Meeting {meeting.Id} has no audio"));
            return () =>
            {
                transcript.Content = sentences;
                transcript.DownloadLink = state.PutBlob($"meetings/{meeting.Id}/transcripts/{transcript.Id}.json", Documents.SentencesFile(sentences));
                meeting.Duration = Math.Max(meeting.Duration, (int)Math.Round(seconds));
            };
        });
        return Ok(TranscriptJson(transcript));
    }
}));
Both(group => group.MapPut("/meetings/{id:int}/transcripts", async (HttpContext context, int id) =>
{
    var body = await Read<ContentBody>(context);
    lock (state.Gate)
    {
        if (FindMeeting(context, id) is not { } meeting)
        {
            return NotFound();
        }
        var transcript = new Transcript { Id = state.NextId(), Status = 2, FileId = meeting.FileId, Content = body?.Content ?? [] };
        transcript.DownloadLink = state.PutBlob($"meetings/{meeting.Id}/transcripts/{transcript.Id}.json", Documents.SentencesFile(transcript.Content));
        meeting.Transcripts.Add(transcript);
        return Ok(TranscriptJson(transcript));
    }
}));
Both(group => group.MapPut("/meetings/{id:int}/transcripts/{transcriptId:int}", async (HttpContext context, int id, int transcriptId) =>
{
    var body = await Read<ContentBody>(context);
    lock (state.Gate)
    {
        if (FindMeeting(context, id) is not { } meeting || meeting.Transcripts.Find(transcript => transcript.Id == transcriptId) is not { } found)
        {
            return NotFound();
        }
        found.Content = body?.Content ?? [];
        found.UpdatedAt = DateTime.UtcNow;
        found.DownloadLink = state.PutBlob($"meetings/{meeting.Id}/transcripts/{found.Id}.json", Documents.SentencesFile(found.Content));
        return Results.NoContent();
    }
}));
Both(group => group.MapPost("/meetings/{id:int}/transcripts/stream", (HttpContext context, int id) => StartStream(context, id, false)));
Both(group => group.MapPost("/meetings/{id:int}/transcripts/stream-bidi", (HttpContext context, int id) => StartStream(context, id, true)));

Both(group => group.MapGet("/meetings/{id:int}/summaries", (HttpContext context, int id) =>
{
    lock (state.Gate) return FindMeeting(context, id) is { } meeting ? Ok(meeting.Summaries.AsEnumerable().Reverse().Select(SummaryJson).ToList()) : NotFound();
}));
Both(group => group.MapGet("/meetings/{id:int}/summaries/{summaryId:int}", (HttpContext context, int id, int summaryId) =>
{
    lock (state.Gate) return FindMeeting(context, id)?.Summaries.Find(summary => summary.Id == summaryId) is { } found ? Ok(SummaryJson(found)) : NotFound();
}));
Both(group => group.MapPost("/meetings/{id:int}/summaries", async (HttpContext context, int id) =>
{
    var body = await Read<CreateSummaryBody>(context);
    lock (state.Gate)
    {
        if (FindMeeting(context, id) is not { } meeting)
        {
            return NotFound();
        }
        if (meeting.Summaries.Count >= state.Seed.SummaryQuotaCount)
        {
            return Error(400, 400, "Summary quota reached");
        }
        var custom = body?.SummaryCustomTemplateId is int customId ? FindCustomTemplate(context, customId) : null;
        if (body?.SummaryCustomTemplateId != null && custom == null)
        {
            return NotFound();
        }
        var template = state.Seed.SummaryTemplates.Find(item => item.Id == (custom?.SummaryTemplateId ?? body?.SummaryTemplateId)) ?? state.Seed.SummaryTemplates[0];
        var summary = new Summary
        {
            Id = state.NextId(), SummaryRoleId = body?.SummaryRoleId, SummaryPurposeId = body?.SummaryPurposeId,
            Language = string.IsNullOrEmpty(body?.Language) ? state.Language : body.Language, Topic = body?.Topic ?? "",
            TemplateName = custom?.Name ?? template.Name, Sections = custom?.Sections ?? template.Sections,
            SpeakerDialogue = body?.GenerateSpeakerDialogue ?? false
        };
        meeting.Summaries.Add(summary);
        StartSummary(meeting, summary);
        return Ok(SummaryJson(summary));
    }
}));
Both(group => group.MapPut("/meetings/{id:int}/summaries/{summaryId:int}", (HttpContext context, int id, int summaryId) =>
{
    lock (state.Gate)
    {
        if (FindMeeting(context, id) is not { } meeting || meeting.Summaries.Find(summary => summary.Id == summaryId) is not { } found)
        {
            return NotFound();
        }
        StartSummary(meeting, found);
        return Ok(SummaryJson(found));
    }
}));
Both(group => group.MapMethods("/meetings/{id:int}/summaries/{summaryId:int}/pinned", ["PATCH"], async (HttpContext context, int id, int summaryId) =>
{
    var body = await Read<PinBody>(context);
    lock (state.Gate)
    {
        if (FindMeeting(context, id)?.Summaries.Find(summary => summary.Id == summaryId) is not { } found)
        {
            return NotFound();
        }
        found.IsPinned = body?.IsPin ?? found.IsPinned;
        return Done();
    }
}));

Both(group => group.MapGet("/meetings/{id:int}/translations", (HttpContext context, int id) =>
{
    lock (state.Gate) return FindMeeting(context, id) is { } meeting ? Ok(meeting.Translations.AsEnumerable().Reverse().Select(TranslationJson).ToList()) : NotFound();
}));
Both(group => group.MapGet("/meetings/{id:int}/translations/{translationId:int}", (HttpContext context, int id, int translationId) =>
{
    lock (state.Gate)
    {
        return FindMeeting(context, id)?.Translations.Find(translation => translation.Id == translationId) is { } found ? Ok(TranslationJson(found)) : NotFound();
    }
}));
Both(group => group.MapPost("/meetings/{id:int}/translations", async (HttpContext context, int id) =>
{
    var body = await Read<TranslationBody>(context);
    lock (state.Gate)
    {
        if (FindMeeting(context, id) is not { } meeting || string.IsNullOrEmpty(body?.Language))
        {
            return Error(404, 404, "No such meeting or no language");
        }
        var translation = new Translation { Id = state.NextId(), Language = body.Language };
        meeting.Translations.Add(translation);
        state.Run(translation, null, () =>
        {
            List<Sentence> sentences;
            lock (state.Gate) sentences = Documents.Translate(LatestTranscript(meeting)?.Content ?? throw new InvalidOperationException("No transcript"), translation.Language);
            return () =>
            {
                translation.Content = sentences;
                translation.DownloadLink = state.PutBlob($"meetings/{meeting.Id}/translations/{translation.Id}.json", Documents.SentencesFile(sentences));
            };
        });
        return Ok(TranslationJson(translation));
    }
}));
personal.MapPost("/languages/translate", async (HttpContext context) =>
{
    var body = await Read<TranslateBody>(context);
    return body == null ? Error(400, 400, "A text is needed") : Ok(new { text = Documents.Mark(body.LanguageCode ?? "", body.Text ?? "") });
});

personal.MapPost("/files", async (HttpContext context) =>
{
    var body = await Read<CreateFilesBody>(context);
    lock (state.Gate)
    {
        var file = new UploadFile { Id = state.NextId(), FileName = body?.Filename ?? "audio" };
        state.Files[file.Id] = file;
        var chunked = body?.ChunkUpload == true;
        var links = chunked ? Enumerable.Range(0, Math.Max(body!.NumChunks, 1)).Select(index => $"{State.Origin}/upload/{file.Id}/{index}").ToList() : null;
        return Ok(new
        {
            id = file.Id, upload_link = chunked ? null : $"{State.Origin}/upload/{file.Id}/0", chunk_upload_links = links,
            storage_type = body?.StorageType ?? "AZURE_BLOB", download_link = (string?)null
        });
    }
});
personal.MapMethods("/files/{id:int}/complete", ["PATCH"], async (int id, HttpContext context) =>
{
    var body = await Read<CompleteFilesBody>(context);
    lock (state.Gate)
    {
        if (!state.Files.TryGetValue(id, out var file))
        {
            return NotFound();
        }
        var expected = body?.ChunkUpload == true ? body.NumChunks : 1;
        if (file.Chunks.Count != expected || file.Chunks.Keys.Max() != expected - 1)
        {
            return Error(400, 400, $"{file.Chunks.Count} of {expected} chunks uploaded");
        }
        file.DownloadLink = state.PutBlob($"files/{file.Id}/audio{SafeExtension(file.FileName)}", file.Chunks.Values.SelectMany(chunk => chunk).ToArray());
        file.Chunks.Clear();
        return Ok(new
        {
            id = file.Id, name = file.FileName, is_verified = true, storage_type = "AZURE_BLOB", download_link = file.DownloadLink,
            created_at = file.CreatedAt, expired_at = file.CreatedAt.AddDays(30)
        });
    }
});

app.MapGet("/api/v2/enterprise/workspaces", () =>
{
    lock (state.Gate) return Ok(new { total = state.Workspaces.Count, data = state.Workspaces.Select(WorkspaceJson).ToList() });
});
app.MapGet("/api/v2/enterprise/workspaces/eligibilities", () =>
{
    lock (state.Gate) return Ok(state.Eligibilities);
});
workspace.MapGet("/members/me", (HttpContext context) =>
{
    lock (state.Gate) return Ok(WorkspaceJson(state.Workspaces.Find(item => item.Alias == Space(context))!));
});
workspace.MapGet("/members/count", () => Ok(new { total_members = 1 }));
workspace.MapGet("/features", (HttpContext context) =>
{
    lock (state.Gate) return Ok(new { bidirectional_transcript = state.Workspaces.Find(item => item.Alias == Space(context))!.BidirectionalTranscript });
});

// ---- Web domain: documents ----
app.MapGet("/api/v2/download/document", (int id, string? create_at, string? fileType, string? downloadType, string? filename) =>
{
    lock (state.Gate)
    {
        if (state.Meetings.Find(meeting => meeting.Id == id) is not { } meeting)
        {
            return NotFound();
        }
        byte[]? bytes;
        if (downloadType == "translation")
        {
            if (meeting.Translations.LastOrDefault(translation => translation.Status == 2) is not { } translation)
            {
                return Error(404, 404, "The meeting has no translation");
            }
            bytes = Documents.Document(fileType ?? "", meeting.Name, create_at ?? "", $"Translation ({translation.Language})", translation.Content, null);
        }
        else
        {
            var summary = meeting.Summaries.Where(item => item.Status == 2).OrderBy(item => item.IsPinned).LastOrDefault();
            bytes = Documents.Document(fileType ?? "", meeting.Name, create_at ?? "", "Transcript", LatestTranscript(meeting)?.Content ?? [], summary?.Text);
        }
        return bytes == null ? Error(400, 400, $"Unknown file type {fileType}") : Results.File(bytes, "application/octet-stream", $"{filename ?? meeting.Name}.{fileType}");
    }
});

// ---- Blob storage: uploads and every download_link ----
app.MapMethods("/upload/{id:int}/{index:int}", ["PUT", "POST"], async (HttpContext context, int id, int index) =>
{
    using var bytes = new MemoryStream();
    await context.Request.Body.CopyToAsync(bytes);
    lock (state.Gate)
    {
        if (!state.Files.TryGetValue(id, out var file))
        {
            return NotFound();
        }
        file.Chunks[index] = bytes.ToArray();
        return Results.StatusCode(201);
    }
});
app.MapGet("/blob/{**rest}", (HttpContext context) =>
{
    lock (state.Gate)
    {
        var key = context.Request.Path.Value ?? "";
        return state.Blobs.TryGetValue(key, out var bytes) ? Results.Bytes(bytes, ContentType(key)) : NotFound();
    }
});

// The installer download links of Config/appsettings.json: the installer stand-in is a shell script that installs
// nothing and notes beside itself that it ran.
app.MapGet("/download/{name}", (string name) => Results.File(Encoding.UTF8.GetBytes(
    $"#!/bin/sh\n# Stand-in for the AlbeMex installer {name}: it installs nothing.\ndate > \"$0.ran\"\n"), "application/octet-stream", name));

// ---- Test routes ----
app.MapPost("/test/reset", () =>
{
    lock (state.Gate) state.Reset();
    return Results.NoContent();
});
app.MapPost("/test/subscription", async (HttpContext context) =>
{
    var body = await Read<LevelBody>(context);
    lock (state.Gate) state.Level = body?.Level ?? state.Level;
    return Results.NoContent();
});
app.MapPost("/test/workspaces", async (HttpContext context) =>
{
    var body = await Read<WorkspaceBody>(context);
    if (string.IsNullOrEmpty(body?.Alias))
    {
        return Error(400, 400, "An alias is needed");
    }
    lock (state.Gate)
    {
        state.Workspaces.RemoveAll(item => item.Alias == body.Alias);
        state.Workspaces.Add(new Workspace(body.Alias, body.Name ?? body.Alias, body.Role == "owner", body.BidirectionalTranscript));
    }
    return Results.NoContent();
});
app.MapPost("/test/app-version", async (HttpContext context) =>
{
    var body = await JsonNode.ParseAsync(context.Request.Body);
    lock (state.Gate) state.AppVersion = body ?? state.AppVersion;
    return Results.NoContent();
});
app.MapPost("/test/revoke", () =>
{
    lock (state.Gate)
    {
        state.AccessTokens.Clear();
        state.RefreshTokens.Clear();
    }
    return Results.NoContent();
});
app.MapPost("/test/eligibilities", async (HttpContext context) =>
{
    var body = await Read<Eligibilities>(context);
    lock (state.Gate) state.Eligibilities = body ?? state.Eligibilities;
    return Results.NoContent();
});

app.MapPost("/test/fail", async (HttpContext context) =>
{
    var body = await Read<Failure>(context);
    lock (state.Gate) state.Failures.Add(body ?? new Failure());
    return Results.NoContent();
});

app.Run();

// ---- Helpers ----

async Task<IResult> StartStream(HttpContext context, int id, bool bilingual)
{
    var body = await Read<JsonObject>(context);
    var port = Regex.Match(body?["offer"]?["sdp"]?.ToString() ?? "", @"m=audio (\d+)");
    if (!port.Success)
    {
        return Error(400, 400, "The offer has no m=audio line");
    }
    var options = body?["options"];
    var languages = (options?[bilingual ? "auto_detect_source_languages" : "source_languages"] as JsonArray ?? [])
        .Select(language => language?.ToString() ?? "").Where(language => language != "").ToArray();
    lock (state.Gate)
    {
        if (FindMeeting(context, id) is not { } meeting)
        {
            return NotFound();
        }
        var session = new LiveSession(state, meeting, int.Parse(port.Groups[1].Value), languages, bilingual);
        state.LiveSessions.Add(session);
        meeting.Status = 1;
        meeting.UpdatedAt = DateTime.UtcNow;
        var sdp = $"v=0\r\no=- {meeting.Id} 1 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\nc=IN IP4 127.0.0.1\r\n" +
            $"m=audio {session.Port} UDP/TLS/RTP/SAVPF 111\r\na=rtpmap:111 opus/48000/2\r\na=fmtp:111 useinbandfec=1\r\na=recvonly\r\n";
        return Ok(new { offer = new { type = "answer", sdp, ice_servers = Array.Empty<object>() } });
    }
}

void StartSummary(Meeting meeting, Summary summary)
{
    summary.DownloadLink = null;
    state.Run(summary, null, () =>
    {
        string text;
        lock (state.Gate)
        {
            var sentences = LatestTranscript(meeting)?.Content ?? throw new InvalidOperationException("No transcript");
            var role = state.Seed.SummaryRoles.Find(item => item.Id == summary.SummaryRoleId)?.Name;
            var purpose = state.Seed.SummaryPurposes.Find(item => item.Id == summary.SummaryPurposeId)?.Name;
            text = Documents.SummaryText(summary, meeting.Name, sentences, role, purpose);
        }
        return () =>
        {
            summary.Text = text;
            summary.DownloadLink = state.PutBlob($"meetings/{meeting.Id}/summaries/{summary.Id}.md", Encoding.UTF8.GetBytes(text));
        };
    });
}

string Space(HttpContext context) => context.Request.RouteValues["alias"] as string ?? "";
bool IsMe(string uuid) => uuid == "me" || uuid == state.Seed.Account.Uuid;
Meeting? FindMeeting(HttpContext context, int id) => state.Meetings.Find(meeting => meeting.Id == id && meeting.Space == Space(context));
CustomTemplate? FindCustomTemplate(HttpContext context, int id) => state.CustomTemplates.Find(custom => custom.Id == id && custom.Space == Space(context));
Transcript? LatestTranscript(Meeting meeting) => meeting.Transcripts.LastOrDefault(transcript => transcript.Status == 2);
byte[]? BlobOf(string? link) => link != null && state.Blobs.TryGetValue(link[State.Origin.Length..], out var bytes) ? bytes : null;

object MeetingJson(Meeting meeting) => new
{
    id = meeting.Id, status = meeting.Status, created_at = meeting.CreatedAt, updated_at = meeting.UpdatedAt, download_link = meeting.DownloadLink,
    name = meeting.Name, duration = meeting.Duration, is_public = meeting.IsPublic, user_id = state.Seed.Account.Uuid,
    has_summary = meeting.Summaries.Any(summary => summary.Status == 2)
};
object TranscriptJson(Transcript transcript) => new
{
    id = transcript.Id, status = transcript.Status, created_at = transcript.CreatedAt, updated_at = transcript.UpdatedAt,
    download_link = transcript.DownloadLink, file_id = transcript.FileId, feedback_sentiment = transcript.FeedbackSentiment,
    feedback_comment = transcript.FeedbackComment
};
object SummaryJson(Summary summary) => new
{
    id = summary.Id, status = summary.Status, created_at = summary.CreatedAt, updated_at = summary.UpdatedAt, download_link = summary.DownloadLink,
    file_id = (int?)null, feedback_sentiment = summary.FeedbackSentiment, feedback_comment = summary.FeedbackComment, is_pinned = summary.IsPinned,
    summary_role_id = summary.SummaryRoleId, summary_purpose_id = summary.SummaryPurposeId, language = summary.Language,
    template_name = summary.TemplateName
};
object TranslationJson(Translation translation) => new
{
    id = translation.Id, status = translation.Status, created_at = translation.CreatedAt, updated_at = translation.UpdatedAt,
    download_link = translation.DownloadLink, file_id = (int?)null, feedback_sentiment = translation.FeedbackSentiment,
    feedback_comment = translation.FeedbackComment, language = translation.Language
};
object CustomTemplateJson(CustomTemplate custom) => new
{
    id = custom.Id, summary_template_id = custom.SummaryTemplateId, name = custom.Name, is_favorite = custom.IsFavorite, is_active = true,
    sections = custom.Sections
};
object WorkspaceJson(Workspace item) => new
{
    workspace_alias = item.Alias, workspace_name = item.Name, is_owner = item.IsOwner, member_name = state.Nickname, workspace_logo_url = (string?)null
};

static IResult Ok(object? result) => Results.Json(new { result }, State.Json);
static IResult Done() => Results.Json(new { status = "success" });
static IResult NotFound() => Error(404, 404, "Not found");
static IResult Error(int status, int code, string message) =>
    Results.Json(new { status = "error", error = new { message, status_code = status, code } }, statusCode: status);

static async Task<T?> Read<T>(HttpContext context) where T : class
{
    try
    {
        return await JsonSerializer.DeserializeAsync<T>(context.Request.Body, State.Json);
    }
    catch (JsonException)
    {
        return null;
    }
}

static string SafeExtension(string fileName)
{
    var extension = Path.GetExtension(fileName).ToLowerInvariant();
    return Regex.IsMatch(extension, @"^\.[a-z0-9]{1,5}$") ? extension : ".bin";
}

static string ContentType(string key) => Path.GetExtension(key) switch
{
    ".json" => "application/json",
    ".md" => "text/markdown; charset=utf-8",
    ".wav" => "audio/wav",
    ".mp3" => "audio/mpeg",
    ".png" => "image/png",
    ".jpg" or ".jpeg" => "image/jpeg",
    _ => "application/octet-stream",
};

static IResult Page(string body) => Results.Content(
    $"<!doctype html><html><head><meta charset=\"utf-8\"><title>AlbeMex sign-in</title></head><body>{body}</body></html>", "text/html; charset=utf-8");

static string LoginForm(string message) =>
    $"<h1>Sign in to AlbeMex</h1>{message}<form method=\"post\" action=\"/login?from=albemex\">" +
    "<p><label>Account <input name=\"account\" autofocus></label></p><p><label>Password <input name=\"password\" type=\"password\"></label></p>" +
    "<p><button type=\"submit\">Sign in</button></p></form>";

static X509Certificate2 LoadOrCreateCertificate(string pemPath)
{
    var keyPath = Path.ChangeExtension(pemPath, ".key");
    if (File.Exists(pemPath) && File.Exists(keyPath))
    {
        try
        {
            var existing = X509Certificate2.CreateFromPemFile(pemPath, keyPath);
            if (existing.NotBefore <= DateTime.Now && existing.NotAfter > DateTime.Now.AddDays(1))
            {
                return existing;
            }
        }
        catch (CryptographicException)
        {
        }
    }
    using var key = RSA.Create(2048);
    var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName("localhost");
    names.AddIpAddress(IPAddress.Loopback);
    names.AddIpAddress(IPAddress.IPv6Loopback);
    request.CertificateExtensions.Add(names.Build());
    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
    request.CertificateExtensions.Add(new X509KeyUsageExtension(
        X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, true));
    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
    request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
    using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pemPath))!);
    File.WriteAllText(keyPath, key.ExportPkcs8PrivateKeyPem());
    if (!OperatingSystem.IsWindows())
    {
        File.SetUnixFileMode(keyPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
    }
    File.WriteAllText(pemPath, created.ExportCertificatePem());
    return X509Certificate2.CreateFromPemFile(pemPath, keyPath);
}

record LoginBody(string? Account, string? Password);
record ChangePasswordBody(string? OldPassword, string? Password);
record UserInfoBody(string? Name, string? Language);
record ReurlBody(string? Uri);
record CouponBody(string? CouponNo);
record CreateCustomTemplateBody(int? SummaryTemplateId, string? CustomTemplateName, List<Section>? Sections, bool IsFavorite);
record UpdateCustomTemplateBody(string? CustomTemplateName, string? SummaryTemplateId, bool? IsFavorite, List<Section>? Sections);
record FeedbackBody(bool? Sentiment, string? Comment);
record CreateMeetingBody(string? Name, int? FileId, int UploadMethod, int Duration);
record RenameBody(string? Name);
record PublicBody(bool? IsPublic);
record DurationBody(int? Duration);
record ContentBody(List<Sentence>? Content);
record CreateSummaryBody(int? SummaryRoleId, int? SummaryPurposeId, string? Topic, string? Language, int? SummaryTemplateId,
    int? SummaryCustomTemplateId, bool? GenerateSpeakerDialogue);
record PinBody(bool? IsPin);
record TranslationBody(string? Language);
record TranslateBody(string? Text, string? LanguageCode);
record CreateFilesBody(string? StorageType, string? Filename, bool? ChunkUpload, int NumChunks);
record CompleteFilesBody(int NumChunks, bool? ChunkUpload);
record LevelBody(int? Level);
public class Failure { public string Path { get; set; } = "/"; public int Status { get; set; } = 500; public int Count { get; set; } = 1; }
record WorkspaceBody(string? Alias, string? Name, string? Role, bool BidirectionalTranscript);
