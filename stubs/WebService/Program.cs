// Starts the web service stand-in: port (default 5080), --refuse-tokens to take the app's "service down" branches, --drop-posts to drop each service post.
using System;
using System.Linq;
using System.Threading;

int port = args.Where(a => !a.StartsWith("--")).Select(int.Parse).DefaultIfEmpty(5080).First();
var service = new WebService.Service(port) { RefuseTokens = args.Contains("--refuse-tokens"), DropPosts = args.Contains("--drop-posts") };
service.Start();
Console.WriteLine("web service: listening on http://127.0.0.1:" + port + "/" + (service.RefuseTokens ? " (refusing tokens)" : ""));
Thread.Sleep(Timeout.Infinite);
