// MivotoServer: stand-in for the file-sharing service, which cannot be had here. One program on
// 127.0.0.1 over one data folder: every top folder whose name does not start with "." is a project
// (an AFP volume), and server.json at the top holds the service's data (ServerData.cs).
//
//     MivotoServer.exe <dataDir> [--afp <port>] [--http <port>]
//
// What it serves, on the real files of the data folder:
//   --afp  AFP 3.1-3.4 over DSI/TCP (AfpServer.cs). DSI: GetStatus, OpenSession, CloseSession,
//          Tickle, Command, Write. Logins (against the users of server.json): DHX2, DHCAST128.
//          AFP: FPLogin, FPLoginCont, FPLogout, FPGetSessionToken, FPDisconnectOldSession,
//          FPGetSrvrParms, FPOpenVol, FPGetVolParms, FPOpenDir, FPCloseDir, FPEnumerateExt2,
//          FPGetFileDirParms, FPSetFileParms, FPCreateFile, FPCreateDir, FPDelete, FPRename,
//          FPMoveAndRename, FPOpenFork, FPCloseFork, FPReadExt, FPWriteExt, FPSetForkParms,
//          FPByteRangeLockExt.
//   --http the web API (WebApi.cs: JSON, Bearer tokens; the user, team and token lifetime come from
//          server.json; tokens, one-time codes and devices are kept in memory and under .mivoto/).
//          Every route but the token's needs a valid token (401), answers 402 while the team's
//          payment_required is set and, where it has device_restriction, needs a permitted device
//          (401 {code}; the device routes excepted). Each area adds its routes in WebApi.<Area>.cs.
//          Items.cs (shared by the areas): item ids over the data folder's paths (.mivoto/ids.json),
//          the user's My folder (.home/<login>, ids "0" and "01"), the projects of server.json's
//          "projects" with their members' roles, and the log of changes made through the API
//          (.mivoto/events.json).
//          WebApi.Auth.cs:
//          POST /oauth/token                 password grant (onetime_token, enterprise_account) and
//                                            refresh grant; 400 {error, error_description}
//          GET  /users/me                    the signed-in user, with enterprises and volumes
//                                            {total_count, entries}
//          GET  /enterprises/{id}            the team with its settings (afps_url: the AFP part)
//          POST /users/devices               request access for this device (a new digest)
//          GET  /users/devices/auth_url      answers once the device is permitted, else 401 {code}
//          WebApi.Update.cs (no token needed; the files of the data folder's .updates/):
//          GET  /                            front page: links to the files of .updates/
//          GET  /appcast.xml                 the Sparkle appcast, .updates/appcast.xml
//          GET  /updates/{name}              a file of .updates/ (an update an appcast item names)
//          WebApi.Transfer.cs (items of the My folder, "0"/"01", and of the projects; 403 without the
//          role's right, can_upload or can_download):
//          GET  /folders/{id}/nodes          the folders and files in it ("projects": the user's
//                                            projects), with my_role and my_permissions
//          POST /folders                     {name, parent:{id}}: a new folder (one of that name
//                                            already there is the answer)
//          GET  /items/knock                 ?name&size&knock_id: room for the file in the folder's
//                                            project, else 422 {code: item_quota_error}
//          POST /folders/{id}/multipart_uploads               {size}: a new upload {s3key}
//          POST /folders/{id}/multipart_uploads/{key}/parts/{n} {url} to PUT part n to
//          PUT  /multipart_uploads/{key}/parts/{n}?signature  the part (Content-MD5 checked); ETag
//          POST /folders/{id}/multipart_uploads/{key}/finish  {name, etags}: the parts joined into
//                                            the file (a "create" event), the item
//          DELETE /folders/{id}/multipart_uploads/{key}       drops the upload and its parts
//          GET  /files/{id}/token            {url} from which the file is read while the server runs
//          GET  /downloads/{token}           the file, or the Range asked (206, Content-Range)
//          GET  /files/{id}/sha1             {sha1}: the content's SHA-1 in lower-case hex
//          WebApi.Mount.cs (the project window; its drives are the AFP part's volumes, where FPOpenVol
//          also opens the user's own My folder under the user's login):
//          GET  /folders/{id}/children       id "projects": the user's projects; "quick_access": those
//                                            of which the user's membership has quick_access; each
//                                            a folder with its volume {total_count, entries}
//          GET  /users                       the team's users (group_id, avatar_url)
//          GET  /enterprises/{id}/groups     the team's groups (server.json "groups")
//          GET  /users/{id}/avatar           .avatars/users/<login>.png, else 404
//          GET  /groups/{id}/icon            .avatars/groups/<id>.png, else 404
//          WebApi.Sync.cs (403 {code: forbidden} where the role does not allow the change):
//          GET  /folders/{id}/items          a page of the folder's items (?offset, ?limit)
//          GET  /events/latest               the newest event the user may see ([] or [one])
//          GET  /events                      the events after ?after (an action_id), oldest first
//          DELETE /files/{id}, /folders/{id} delete (event "trash")
//          PUT  /files/{id}, /folders/{id}   rename {name} or move {parent: {id}} (event "rename"/"move")
//          POST /files/{id}/multipart_modify {size} -> {s3key}; .../{key}/parts/{n} -> {url} (a
//               transfers' part URL);
//               .../{key}/finish {etags} -> the item with the new content (event "modify");
//               DELETE .../{key} drops the upload
//          WebApi.Send.cs:
//          POST /item_mails                  mail items, or make share links (share_link), checked
//                                            by the team's item_mails rules; 400 {code} (e.g.
//                                            invalid_destinations_error, too_late_expires_at_error)
//          PUT  /item_mails/{id}             change one: password, expiry, destinations (an id
//                                            keeps its link)
//          POST /direct_item_mails           multipart: item_mail (JSON), via, files[]; the files
//                                            are kept with the mail under .mivoto/item_mails/
//          GET  /addresses                   the user's address book (server.json users[].addresses)
//          GET  /users/{id}                  one of the team's users
//          GET  /{files|folders}/{id}        an item with item_collection, tags, properties (of its
//                                            project), property_values and uploader
//          GET  /{files|folders}/{id}/permissions  the user's rights on it (by role)
//          PATCH /{files|folders}/{id}       {tags}: the item's tags (.mivoto/metadata.json)
//          POST /{files|folders}/{id}/property_values, PUT|DELETE /property_values/{id}
//          GET  /files/{id}/thumbnail        a png of an image file (max_width, max_height,
//                                            pixel_ratio), else 404
//          WebApi.Search.cs:
//          POST /search                      {Keywords}: the items of the user's projects and My
//                                            folder whose names hold every keyword, with their
//                                            volumes and path_collection {total_count, entries}
using System;
using System.Threading;

namespace MivotoServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int afpPort = -1, httpPort = -1;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--afp" && int.TryParse(args[i + 1], out var p)) afpPort = p;
                else if (args[i] == "--http" && int.TryParse(args[i + 1], out var h)) httpPort = h;
                else return Usage();
            }
            if (args.Length == 0 || args.Length % 2 == 0 || (afpPort < 0 && httpPort < 0)) return Usage();

            if (afpPort >= 0)
            {
                var afp = new AfpServer(args[0], afpPort);
                afp.Start();
                afpPort = afp.Port;
                Console.WriteLine("AFP: listening on 127.0.0.1:{0}, serving {1}", afp.Port, args[0]);
            }
            if (httpPort >= 0)
            {
                var web = new WebApi(args[0], httpPort, afpPort);
                web.Start();
                Console.WriteLine("HTTP: listening on 127.0.0.1:{0}, serving {1}", web.Port, args[0]);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: MivotoServer.exe <dataDir> [--afp <port>] [--http <port>]");
            return 1;
        }
    }
}
