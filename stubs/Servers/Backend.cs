// Stands in for the app's backend: app.sitetours.example (Constants.secureURL), the same service as the login page
// host and cookie domain app.sitecapture.example, the project list and signed-upload host app.service.example and the
// host app.projects.example that relative URLs get (LoadProjectExtension.getCompleteUrl). One state for all four.
// Data folder <data>/backend: users/<id>.json (email, password hash, name, roles, companies), sessions.json,
// projects/<id>/project.json (the record with its access level and authorities) and history.json (one entry per
// saved version, with the URL of that version's .holo), files/<key> (uploaded files, served back under the URL the
// signed-URL route returns). Users are added with --user email:password:Name (repeatable) or --users <file> (one
// email:password:Name a line); they hold only user_role_basic.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    static class Backend
    {
        static readonly string[] hosts = { "app.sitetours.example", "app.sitecapture.example", "app.service.example", "app.projects.example" };
        const string filesHost = "app.service.example";

        public static void Map(WebApplication app, string data, string[] args) {
            var s = new BackendStore(Path.Combine(data, "backend"));
            for (int i = 0; i + 1 < args.Length; i++) {
                if (args[i] == "--user") s.addUser(args[i + 1]);
                if (args[i] == "--users") foreach (var line in File.ReadAllLines(args[i + 1])) if (line.Trim().Length > 0 && !line.StartsWith("#")) s.addUser(line.Trim());
            }
            foreach (var host in hosts) {
                string h = "/" + host;
                app.MapPost(h + "/v1/auth/basicLogin", Task<IResult> (HttpContext c) => s.login(c)); // the return type said: else the lambda is taken as a RequestDelegate
                app.MapGet(h + "/v1/users/getLoggedInUser", (HttpContext c) => s.loggedInUser(c));
                app.MapGet(h + "/v1/users/logout", (HttpContext c) => s.logout(c));
                app.MapGet(h + "/v2/payments/applyTrial", (HttpContext c) => s.applyTrial(c));
                app.MapPost(h + "/v1/auth/resetPw", Task<IResult> (HttpContext c) => s.resetPassword(c));
                app.MapGet(h + "/v2/projects/recent", (HttpContext c) => s.recent(c));
                app.MapGet(h + "/v2/projects/shared", (HttpContext c) => s.shared(c));
                app.MapGet(h + "/v2/projects/archived", (HttpContext c) => s.archived(c));
                app.MapPost(h + "/v2/projects", Task<IResult> (HttpContext c) => s.saveProject(c));
                app.MapGet(h + "/v2/projects/{id}", (HttpContext c, string id) => s.projectDetails(c, id));
                app.MapGet(h + "/v2/projects/{id}/baseAndCurrentVersion", (HttpContext c, string id) => s.baseAndCurrent(c, id));
                app.MapGet(h + "/v2/projects/{id}/versions", (HttpContext c, string id) => s.versions(c, id));
                app.MapPut(h + "/v2/projects/{id}/downloadCompleted", (HttpContext c, string id) => s.downloadCompleted(c, id));
                app.MapPost(h + "/v2/projects/{id}/share", (HttpContext c, string id) => s.share(c, id));
                app.MapGet(h + "/v3/dashboard/company", (HttpContext c) => s.companies(c));
                app.MapGet(h + "/v3/dashboard/company/{companyId}/subscription/usage", (HttpContext c, string companyId) => s.companyUsage(c, companyId));
                app.MapPost(h + "/v3/dashboard/company/{companyId}/project", (HttpContext c, string companyId) => s.saveCompanyProject(c, companyId));
                app.MapGet(h + "/v1/file/signedUrl", (HttpContext c) => s.signedUrl(c, filesHost));
                app.MapGet(h + "/v2/admin/projects/{id}", (HttpContext c, string id) => s.adminProject(c, id));
            }
            app.MapPut("/" + filesHost + "/files/{key}", (HttpContext c, string key) => s.putFile(c, key));
            app.MapGet("/" + filesHost + "/files/{key}", (HttpContext c, string key) => s.getFile(c, key));
        }
    }

    class BackendStore
    {
        public const string BASIC_ROLE = "user_role_basic";
        static readonly string[] freeRoles = { BASIC_ROLE, "user_role_inactive" };
        readonly string root;
        readonly object gate = new object();

        public BackendStore(string root) {
            this.root = root;
            foreach (var d in new[] { "users", "projects", "files" }) Directory.CreateDirectory(Path.Combine(root, d));
        }

        // ---- files of the store ----
        string usersDir => Path.Combine(root, "users");
        string projectsDir => Path.Combine(root, "projects");
        string filesDir => Path.Combine(root, "files");

        static JsonObject readObj(string path) => File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : null;
        static JsonArray readArr(string path) => File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsArray() : new JsonArray();
        static void write(string path, JsonNode n) {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp"; // replaced whole, so that no reader sees it half written
            File.WriteAllText(tmp, n.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, path, true);
        }
        static long now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds(); // the app reads its times as unix seconds
        static string hash(string password, string salt) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + password)));
        static string str(JsonNode n) => n == null ? null : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();

        // ---- users and sessions ----
        public void addUser(string spec) {
            var parts = spec.Split(':', 3);
            if (parts.Length < 2) throw new ArgumentException("--user email:password[:Name]");
            lock (gate) {
                var u = userByEmail(parts[0]) ?? new JsonObject {
                    ["userId"] = "u" + (Directory.GetFiles(usersDir).Length + 1001),
                    ["mailAddress"] = parts[0],
                    ["activeRoles"] = new JsonArray(BASIC_ROLE),
                    ["accountCreationDate"] = now(),
                };
                var salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
                u["salt"] = salt;
                u["passwordHash"] = hash(parts[1], salt);
                u["name"] = parts.Length > 2 ? parts[2] : parts[0].Split('@')[0];
                write(Path.Combine(usersDir, str(u["userId"]) + ".json"), u);
            }
        }

        JsonObject userByEmail(string email) {
            foreach (var f in Directory.GetFiles(usersDir, "*.json")) {
                var u = readObj(f);
                if (string.Equals(str(u["mailAddress"]), email, StringComparison.OrdinalIgnoreCase)) return u;
            }
            return null;
        }

        JsonObject userById(string id) => id == null ? null : readObj(Path.Combine(usersDir, Path.GetFileName(id) + ".json"));

        string sessionsFile => Path.Combine(root, "sessions.json");

        static string sessionId(HttpContext c) => c.Request.Cookies["JSESSIONID"];

        JsonObject currentUser(HttpContext c) {
            var sid = sessionId(c);
            if (sid == null) return null;
            lock (gate) return userById(str(readObj(sessionsFile)?[sid]));
        }

        // The user as the app reads it (HoloUser): no password fields.
        static JsonObject publicUser(JsonObject u) {
            var p = u.DeepClone().AsObject();
            p.Remove("salt"); p.Remove("passwordHash"); p.Remove("companies");
            p["subscrRoles"] = p["activeRoles"]?.DeepClone();
            return p;
        }

        static IResult json(object o) => Results.Text(o is JsonNode n ? n.ToJsonString() : JsonSerializer.Serialize(o), "application/json");
        static IResult error(string error, string message = null, JsonNode data = null) =>
            json(new JsonObject { ["status"] = "error", ["error"] = error, ["error_v2"] = error, ["message"] = message ?? error, ["data"] = data });
        static IResult notLoggedIn() => error("authentication_error", "not logged in");

        public async Task<IResult> login(HttpContext c) {
            var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
            string email = form?["userId"], password = form?["password"];
            var sid = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            c.Response.Headers.Append("Set-Cookie", "JSESSIONID=" + sid + "; Path=/; HttpOnly");
            JsonObject u;
            lock (gate) {
                u = string.IsNullOrEmpty(email) ? null : userByEmail(email);
                if (u == null || str(u["passwordHash"]) != hash(password ?? "", str(u["salt"]))) return error("authentication_error", "Wrong email or password");
                var sessions = readObj(sessionsFile) ?? new JsonObject();
                sessions[sid] = str(u["userId"]);
                write(sessionsFile, sessions);
            }
            return json(new JsonObject { ["status"] = "success", ["data"] = publicUser(u) });
        }

        public IResult loggedInUser(HttpContext c) {
            var u = currentUser(c);
            return u == null ? notLoggedIn() : json(new JsonObject { ["status"] = "success", ["data"] = publicUser(u) });
        }

        public IResult logout(HttpContext c) {
            var sid = sessionId(c);
            lock (gate) {
                var sessions = readObj(sessionsFile);
                if (sid != null && sessions != null && sessions.Remove(sid)) write(sessionsFile, sessions);
            }
            return json(new JsonObject { ["status"] = "success" });
        }

        // No trial is given here: the users have no plan but the basic one.
        public IResult applyTrial(HttpContext c) {
            var u = currentUser(c);
            return u == null ? notLoggedIn() : json(new JsonObject { ["status"] = "not_applied", ["data"] = publicUser(u) });
        }

        // The reset mail is written to <data>/backend/mails.log (what a mail server would send).
        public async Task<IResult> resetPassword(HttpContext c) {
            var body = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync())?.AsObject();
            var email = str(body?["resetpw_email"]);
            lock (gate) {
                if (email == null || userByEmail(email) == null) return Results.Json(new { status = "error", error = "not_found_error" }, statusCode: 404);
                File.AppendAllText(Path.Combine(root, "mails.log"), DateTime.UtcNow.ToString("o") + " to " + email + ": password reset link\n");
            }
            return json(new JsonObject { ["status"] = "success" });
        }

        // ---- projects ----
        string projectDir(string id) => Path.Combine(projectsDir, Path.GetFileName(id ?? ""));
        JsonObject project(string id) => id == null ? null : readObj(Path.Combine(projectDir(id), "project.json"));

        IEnumerable<JsonObject> allProjects() => Directory.GetDirectories(projectsDir).Select(d => readObj(Path.Combine(d, "project.json"))).Where(p => p != null);

        // The permissions a user has on a project: "*" for the creator, else those the owner shared.
        static List<string> permissions(JsonObject p, string userId) {
            if (userId == null) return new List<string>();
            if (str(p["creatorId"]) == userId) return new List<string> { "*", "read", "write" };
            var a = p["authorities"]?[userId] as JsonArray;
            return a == null ? new List<string>() : a.Select(x => str(x)).ToList();
        }

        // The record as the user sees it, with currentUserRights.
        static JsonObject forUser(JsonObject p, string userId) {
            var r = p.DeepClone().AsObject();
            r["currentUserRights"] = new JsonObject { ["userId"] = userId, ["permissions"] = new JsonArray(permissions(p, userId).Select(x => (JsonNode)x).ToArray()) };
            return r;
        }

        // start/step paging: `next` is the offset of the next page, null after the last one.
        static JsonObject page(List<JsonObject> list, HttpContext c, string userId, out string next) {
            int start = int.TryParse(c.Request.Query["start"], out var st) ? st : 0;
            int step = int.TryParse(c.Request.Query["step"], out var sp) && sp > 0 ? sp : int.MaxValue - start; // no step asked: the rest
            var items = list.Skip(start).Take(step).Select(p => (JsonNode)forUser(p, userId)).ToArray();
            next = start + step < list.Count ? (start + step).ToString() : null;
            return new JsonObject { ["projects"] = new JsonArray(items), ["next"] = next };
        }

        // Ids as the datastore gives them: large numbers, unique beyond this data folder.
        string newProjectId() {
            string id;
            do id = (1_000_000_000_000_000L + Random.Shared.NextInt64(8_000_000_000_000_000L)).ToString(); while (Directory.Exists(projectDir(id)));
            return id;
        }

        static long modified(JsonObject p) => p["modifiedAt"]?.GetValue<long>() ?? 0;
        static bool archived(JsonObject p) => str(p["archivingState"]) != null && str(p["archivingState"]) != "UNARCHIVED";

        // Recent: the user's own projects, newest change first.
        public IResult recent(HttpContext c) {
            var u = currentUser(c);
            if (u == null) return notLoggedIn();
            string uid = str(u["userId"]);
            List<JsonObject> list;
            lock (gate) list = allProjects().Where(p => str(p["creatorId"]) == uid && !archived(p)).OrderByDescending(modified).ToList();
            return json(new JsonObject { ["status"] = "success", ["data"] = page(list, c, uid, out _) });
        }

        // Shared: the projects others shared with the user (paged the same way when asked).
        public IResult shared(HttpContext c) {
            var u = currentUser(c);
            if (u == null) return notLoggedIn();
            string uid = str(u["userId"]);
            List<JsonObject> list;
            lock (gate) list = allProjects().Where(p => str(p["creatorId"]) != uid && permissions(p, uid).Count > 0 && !archived(p)).OrderByDescending(modified).ToList();
            var pg = page(list, c, uid, out var next);
            return json(new JsonObject { ["status"] = "success", ["data"] = pg["projects"].DeepClone(), ["next"] = next });
        }

        public IResult archived(HttpContext c) {
            var u = currentUser(c);
            if (u == null) return notLoggedIn();
            string uid = str(u["userId"]);
            List<JsonObject> list;
            lock (gate) list = allProjects().Where(p => permissions(p, uid).Count > 0 && archived(p)).OrderByDescending(modified).ToList();
            var pg = page(list, c, uid, out var next);
            return json(new JsonObject { ["status"] = "success", ["data"] = pg["projects"].DeepClone(), ["next"] = next });
        }

        // Public projects are readable by anyone (also without a session), others need a permission.
        bool mayRead(JsonObject p, string uid) => str(p["accessLevel"]) == "public" || str(p["accessLevel"]) == "unlisted" || permissions(p, uid).Count > 0;

        public IResult projectDetails(HttpContext c, string id) {
            var uid = str(currentUser(c)?["userId"]);
            lock (gate) {
                var p = project(id);
                if (p == null) return error("not_found_error");
                if (!mayRead(p, uid)) return error("no_read_permissions");
                return json(new JsonObject { ["status"] = "success", ["data"] = forUser(p, uid) });
            }
        }

        JsonArray history(string id) => readArr(Path.Combine(projectDir(id), "history.json"));

        // The history entry the client's version (its modifiedAt) was made from, and the current record.
        public IResult baseAndCurrent(HttpContext c, string id) {
            var uid = str(currentUser(c)?["userId"]);
            long ts = long.TryParse(c.Request.Query["timestamp"], out var t) ? t : 0;
            lock (gate) {
                var p = project(id);
                if (p == null) return error("not_found_error");
                if (!mayRead(p, uid)) return error("no_read_permissions");
                var h = history(id).Select(x => x.AsObject()).ToList();
                var b = h.LastOrDefault(x => x["timestamp"].GetValue<long>() <= ts) ?? h.FirstOrDefault();
                return json(new JsonObject { ["status"] = "success", ["data"] = new JsonObject { ["baseHistoryEntry"] = b?.DeepClone(), ["currentVersion"] = forUser(p, uid) } });
            }
        }

        public IResult versions(HttpContext c, string id) {
            var uid = str(currentUser(c)?["userId"]);
            lock (gate) {
                var p = project(id);
                if (p == null) return error("not_found_error");
                if (!mayRead(p, uid)) return error("no_read_permissions");
                return json(new JsonObject { ["status"] = "success", ["data"] = new JsonObject { ["entries"] = history(id).DeepClone() } });
            }
        }

        public IResult downloadCompleted(HttpContext c, string id) {
            var uid = str(currentUser(c)?["userId"]);
            lock (gate) {
                var p = project(id);
                if (p == null) return error("not_found_error");
                if (!mayRead(p, uid)) return error("no_read_permissions");
                if (str(p["archivingState"]) == "ARCHIVED_READY_TO_DOWNLOAD") {
                    p["archivingState"] = "ARCHIVED_DOWNLOADED";
                    write(Path.Combine(projectDir(id), "project.json"), p);
                }
                return json(new JsonObject { ["status"] = "success", ["data"] = forUser(p, uid) });
            }
        }

        // What the owner does on the web dashboard: shares a project with another user ({email, permissions: [...]}).
        public async Task<IResult> share(HttpContext c, string id) {
            var u = currentUser(c);
            if (u == null) return notLoggedIn();
            var body = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()).AsObject();
            lock (gate) {
                var p = project(id);
                if (p == null) return error("not_found_error");
                if (!permissions(p, str(u["userId"])).Contains("*")) return error("no_write_permissions");
                var other = userByEmail(str(body["email"]));
                if (other == null) return error("not_found_error", "no such user");
                var auth = p["authorities"] as JsonObject ?? new JsonObject();
                auth[str(other["userId"])] = body["permissions"]?.DeepClone() ?? new JsonArray("read");
                p["authorities"] = auth;
                write(Path.Combine(projectDir(id), "project.json"), p);
                return json(new JsonObject { ["status"] = "success", ["data"] = forUser(p, str(u["userId"])) });
            }
        }

        // Fields of the uploaded Project that are the device's own, not the record's.
        static readonly string[] localFields = { "status", "savedAssets", "currentUserRights", "lastDownloadedAt", "isNew", "onItemInListReached", "slideNodesLoaderProvider", "isOnlineDetailsAvailable", "projectFileName", "sqftUsed" };

        static bool paid(JsonObject u) => (u["activeRoles"] as JsonArray ?? new JsonArray()).Any(r => !freeRoles.Contains(str(r)));

        // POST /v2/projects: creates the project (no valid id yet) or saves a new version of it. A save made from an
        // older version than the current one (modifiedAt differs) is rejected for a merge.
        public async Task<IResult> saveProject(HttpContext c) {
            var u = currentUser(c);
            if (u == null) return notLoggedIn();
            string uid = str(u["userId"]);
            var body = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()).AsObject();
            foreach (var k in body.Select(x => x.Key).Where(k => k.StartsWith("_") || localFields.Contains(k)).ToList()) body.Remove(k);
            string access = str(body["accessLevel"]) ?? "public";
            if (access != "public" && !paid(u)) return error("save_accesslevel_error");
            if (string.IsNullOrEmpty(str(body["fileUrl"]))) return error("error", "the project has no file");
            lock (gate) {
                string id = str(body["id"]);
                var p = long.TryParse(id, out var n) && n > 0 ? project(id) : null;
                if (p == null && long.TryParse(id, out n) && n > 0) return error("not_found_error");
                long t = now();
                var multiGroup = (u["companies"] as JsonArray ?? new JsonArray()).FirstOrDefault(x => (x["groups"] as JsonArray)?.Count > 1);
                if (p == null && multiGroup != null && str(body["groupId"]) == null) // a new project of a user in several groups: which one?
                    return json(new JsonObject { ["status"] = "error", ["error"] = "ambiguous_target_group", ["error_v2"] = "ambiguous_target_group",
                        ["errorData"] = new JsonObject { ["reference"] = "groupId", ["details"] = new JsonObject { ["companyId"] = str(multiGroup["id"]), ["groups"] = multiGroup["groups"].DeepClone() } } });
                if (p == null) {
                    id = newProjectId();
                    p = new JsonObject { ["id"] = id, ["createdAt"] = t, ["creatorId"] = uid, ["originalCreatorId"] = uid, ["authorities"] = new JsonObject(), ["archivingState"] = "UNARCHIVED", ["projectType"] = "DEFAULT" };
                } else {
                    var perms = permissions(p, uid);
                    if (!perms.Contains("*") && !perms.Contains("write")) return error("no_write_permissions");
                    if (archived(p)) return error("archived");
                    if ((body["modifiedAt"]?.GetValue<long>() ?? 0) != modified(p)) {
                        var last = history(id).LastOrDefault();
                        var editor = userById(str(last?["userId"]));
                        return json(new JsonObject {
                            ["status"] = "error", ["code"] = "projectMergeRejected", ["error"] = "mergeError", ["data"] = forUser(p, uid),
                            ["mergeData"] = new JsonObject { ["hasBeenSaved"] = false, ["lastModified"] = modified(p),
                                ["lastEditor"] = new JsonObject { ["userId"] = str(editor?["userId"]), ["name"] = str(editor?["name"]), ["mailAddress"] = str(editor?["mailAddress"]) } } });
                    }
                }
                foreach (var kv in body.ToList())
                    if (kv.Key != "id" && kv.Key != "createdAt" && kv.Key != "creatorId" && kv.Key != "authorities" && kv.Key != "projectType" && kv.Key != "archivingState")
                        p[kv.Key] = kv.Value?.DeepClone();
                p["modifiedAt"] = t;
                p["lastModifiedInDB"] = t;
                var versionsOfFile = p["fileUrlVersions"] as JsonObject ?? new JsonObject();
                versionsOfFile[t.ToString()] = str(p["fileUrl"]);
                p["fileUrlVersions"] = versionsOfFile;
                write(Path.Combine(projectDir(id), "project.json"), p);
                var h = history(id);
                h.Add(new JsonObject { ["id"] = h.Count + 1, ["projectId"] = long.Parse(id), ["userId"] = uid, ["userMail"] = str(u["mailAddress"]),
                    ["timestamp"] = t, ["baseVersionTimestamp"] = body["modifiedAt"]?.DeepClone(), ["slideJsonUrl"] = str(p["fileUrl"]),
                    ["historyEntryType"] = h.Count == 0 ? "CREATED" : "SAVED", ["userAgent"] = c.Request.Headers.UserAgent.ToString() });
                write(Path.Combine(projectDir(id), "history.json"), h);
                return json(new JsonObject { ["status"] = "success", ["data"] = forUser(p, uid) });
            }
        }

        // ---- companies (a user's record may name companies: [{id, name, role, sqftTotal, sqftAssignedToUser, groups: [{id, name}]}]) ----
        public IResult companies(HttpContext c) {
            var u = currentUser(c);
            if (u == null) return notLoggedIn();
            var list = (u["companies"] as JsonArray ?? new JsonArray()).Select(x => (JsonNode)new JsonObject { ["id"] = str(x["id"]), ["name"] = str(x["name"]), ["role"] = str(x["role"]) }).ToArray();
            return json(new JsonObject { ["status"] = "success", ["data"] = new JsonArray(list) });
        }

        // Area used: the sqrftUse of the company's projects (those saved with its groups), by the user and in total.
        public IResult companyUsage(HttpContext c, string companyId) {
            var u = currentUser(c);
            if (u == null) return notLoggedIn();
            var company = (u["companies"] as JsonArray ?? new JsonArray()).FirstOrDefault(x => str(x["id"]) == companyId);
            if (company == null) return error("no_read_permissions");
            string uid = str(u["userId"]);
            List<JsonObject> projects;
            lock (gate) projects = allProjects().Where(p => str(p["companyId"]) == companyId).ToList();
            long used = projects.Sum(p => p["sqrftUse"]?.GetValue<long>() ?? 0);
            long byUser = projects.Where(p => str(p["creatorId"]) == uid).Sum(p => p["sqrftUse"]?.GetValue<long>() ?? 0);
            long total = company["sqftTotal"]?.GetValue<long>() ?? 0;
            return json(new JsonObject { ["status"] = "success", ["data"] = new JsonObject {
                ["user"] = new JsonObject { ["identity"] = uid, ["sqftUsed"] = byUser, ["sqftAssigned"] = company["sqftAssignedToUser"]?.GetValue<long>() ?? 0 },
                ["company"] = new JsonObject { ["companyId"] = companyId, ["sqftUsed"] = used, ["sqftAssigned"] = total, ["sqftTotal"] = total } } });
        }

        // A project made in a company group (after "ambiguous_target_group"): the record only, the app then saves its file.
        public async Task<IResult> saveCompanyProject(HttpContext c, string companyId) {
            var u = currentUser(c);
            if (u == null) return notLoggedIn();
            if (!(u["companies"] as JsonArray ?? new JsonArray()).Any(x => str(x["id"]) == companyId)) return error("no_write_permissions");
            var body = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()).AsObject();
            string uid = str(u["userId"]);
            lock (gate) {
                var id = newProjectId();
                long t = now();
                var p = new JsonObject { ["id"] = id, ["createdAt"] = t, ["modifiedAt"] = t, ["creatorId"] = uid, ["originalCreatorId"] = uid, ["companyId"] = companyId,
                    ["groupId"] = str(body["groupId"]), ["name"] = str(body["name"]), ["clientName"] = str(body["clientName"]), ["address"] = str(body["address"]),
                    ["accessLevel"] = str(body["accessLevel"]) ?? "private", ["sqrftUse"] = body["sqft"]?.DeepClone(), ["archivingState"] = "UNARCHIVED",
                    ["projectType"] = "COLLAB", ["authorities"] = new JsonObject() };
                write(Path.Combine(projectDir(id), "project.json"), p);
                return json(new JsonObject { ["status"] = "success", ["data"] = forUser(p, uid) });
            }
        }

        // ---- files: a signed URL to PUT to, the file served back under the same URL without its query ----
        // The admin view of a project (its file URL and, with includeHistory=true, its versions): for an admin
        // (role "admin") or the project's own users.
        public IResult adminProject(HttpContext c, string id) {
            var u = currentUser(c);
            if (u == null) return notLoggedIn();
            var p = project(id);
            if (p == null) return error("not_found_error");
            bool admin = (u["activeRoles"] as JsonArray ?? new JsonArray()).Any(r => str(r) == "admin");
            if (!admin && permissions(p, str(u["userId"])).Count == 0) return error("permission_denied");
            var d = forUser(p, str(u["userId"]));
            if (c.Request.Query["includeHistory"] == "true") d["history"] = history(id).DeepClone();
            return json(new JsonObject { ["status"] = "success", ["data"] = d });
        }

        public IResult signedUrl(HttpContext c, string filesHost) {
            if (currentUser(c) == null) return notLoggedIn();
            string type = c.Request.Query["contentType"];
            var key = Guid.NewGuid().ToString("N");
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
            lock (gate) File.WriteAllText(Path.Combine(filesDir, key + ".upload"), token + "\n" + (type ?? "application/octet-stream"));
            return json(new JsonObject { ["status"] = "success", ["data"] = new JsonObject {
                ["uploadUrl"] = "https://" + filesHost + "/files/" + key + "?token=" + token, ["method"] = "PUT", ["type"] = type ?? "application/octet-stream",
                ["headers"] = new JsonObject { ["x-upload-token"] = token } } });
        }

        public async Task<IResult> putFile(HttpContext c, string key) {
            key = Path.GetFileName(key);
            var ticket = Path.Combine(filesDir, key + ".upload");
            if (!File.Exists(ticket) || File.ReadAllLines(ticket)[0] != c.Request.Query["token"]) return Results.StatusCode(403);
            var ms = new MemoryStream();
            await c.Request.Body.CopyToAsync(ms);
            var bytes = ms.ToArray();
            File.WriteAllBytes(Path.Combine(filesDir, key), bytes);
            File.WriteAllText(Path.Combine(filesDir, key + ".type"), c.Request.ContentType ?? File.ReadAllLines(ticket)[1]);
            File.Delete(ticket);
            c.Response.Headers.Append("x-goog-hash", "md5=" + Convert.ToBase64String(MD5.HashData(bytes)));
            c.Response.Headers.ETag = "\"" + Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant() + "\"";
            return Results.Ok();
        }

        public IResult getFile(HttpContext c, string key) {
            key = Path.GetFileName(key);
            var f = Path.Combine(filesDir, key);
            if (!File.Exists(f)) return Results.NotFound();
            var type = File.Exists(f + ".type") ? File.ReadAllText(f + ".type") : "application/octet-stream";
            return Results.File(File.ReadAllBytes(f), type);
        }
    }
}
