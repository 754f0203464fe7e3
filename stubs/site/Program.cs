// Stand-in for the coloring book site, which can't be had here: a shop with credits (billing) and a
// registration service (sign-in). It is not the real site; it answers the calls the programs make
// through jalrora.Class.HttpUtil, on 127.0.0.1 only, so their code can run. It answers unpaid:
// every balance is 0 and the credits page sells nothing. Activation codes are printed on this
// console, which stands in for the email. Users live in memory until it stops.
//
//   dotnet run --project stubs/site -- [--port 5080] [--catalog DIR]
using System.IO.Compression;
using System.Security.Cryptography;

int port = 5080;
string catalog = Path.Combine(AppContext.BaseDirectory, "catalog");
for (int i = 0; i + 1 < args.Length; i += 2)
{
	if (args[i] == "--port") port = int.Parse(args[i + 1]);
	else if (args[i] == "--catalog") catalog = args[i + 1];
}
Site.Create(port, catalog).Run();

public class Site
{
	private class User
	{
		public string Uid, Email, Code;
		public bool Activated;
		public int Balance;
		public readonly Dictionary<int, DateTime> Owned = new();
	}

	private record Book(int Id, string Name, string Desc, int Price);

	/// <summary>
	/// The only files of a book folder that are shown before download; the rest come in the zip.
	/// </summary>
	private static readonly string[] shopImages = { "cover.png", "cover-sm.jpg", "pages.jpg" };

	private readonly string catalogDir;
	private readonly List<Book> books = new();
	private readonly Dictionary<int, User> users = new();

	/// <summary>
	/// Builds the site on 127.0.0.1 at the port, serving the books listed in the catalog folder's
	/// catalog.txt, one "id|name|description|price" line each.
	/// </summary>
	public static WebApplication Create(int port, string catalogDir)
	{
		var site = new Site(catalogDir);
		var builder = WebApplication.CreateBuilder();
		builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
		builder.Logging.ClearProviders();
		var app = builder.Build();
		app.MapPost("/svr.php", async (HttpRequest request) =>
		{
			var form = await request.ReadFormAsync();
			lock (site) return site.Server(form);
		});
		app.MapGet("/dl.php", (int id, string uid, int bookId, string bookName) =>
		{
			lock (site) return site.Download(id, uid, bookId, bookName);
		});
		app.MapGet("/catalog/{name}/{file}", (string name, string file) =>
		{
			string path = Path.Combine(catalogDir, name, file);
			bool shown = site.books.Any(b => b.Name == name) && shopImages.Contains(file) && File.Exists(path);
			return shown ? Results.File(path, file.EndsWith(".png") ? "image/png" : "image/jpeg") : Results.NotFound();
		});
		app.MapGet("/credits.php", () => Results.Content(
			"<html><body><h1>Credits</h1><p>You have 0 credits. This stand-in for the site sells no credits.</p></body></html>",
			"text/html"));
		return app;
	}

	private Site(string catalogDir)
	{
		this.catalogDir = catalogDir;
		foreach (string line in File.ReadAllLines(Path.Combine(catalogDir, "catalog.txt")))
		{
			string[] f = line.Split('|');
			if (f.Length == 4) books.Add(new Book(int.Parse(f[0]), f[1], f[2], int.Parse(f[3])));
		}
	}

	/// <summary>
	/// A known id must come with its own uid. An unknown id is taken in as a new user, since
	/// users are forgotten when the stand-in stops.
	/// </summary>
	private User FindUser(int id, string uid)
	{
		if (id <= 0 || string.IsNullOrEmpty(uid)) return null;
		if (!users.TryGetValue(id, out User user))
		{
			user = new User { Uid = uid };
			users.Add(id, user);
		}
		return user.Uid == uid ? user : null;
	}

	private int PageCount(Book book)
	{
		string list = Path.Combine(catalogDir, book.Name, "list.txt");
		return File.Exists(list) ? File.ReadAllLines(list).Count(l => l.Trim().Length > 0) : 0;
	}

	private void SendCode(int id, User user)
	{
		Console.WriteLine($"Activation code for user {id} <{user.Email}>: {user.Code}");
	}

	private IResult Server(IFormCollection form)
	{
		int.TryParse(form["id"], out int id);
		string uid = form["uid"];
		string m = form["m"];
		if (m == "reg")
		{
			if (id <= 0) id = users.Count == 0 ? 1 : users.Keys.Max() + 1;
			User newUser = FindUser(id, uid);
			if (newUser == null) return Results.Text("0");
			newUser.Email = form["email"];
			if (!newUser.Activated)
			{
				newUser.Code = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 6);
				SendCode(id, newUser);
			}
			return Results.Text(id.ToString());
		}

		User user = FindUser(id, uid);
		if (user == null) return Results.Text("unknown user", statusCode: 403);
		switch (m)
		{
			case "act":
				bool match = user.Code != null && user.Code == form["code"];
				if (match) user.Activated = true;
				return Results.Text(match ? "OK" : "WRONG CODE");
			case "resend":
				if (user.Code == null) return Results.Text("NOT REGISTERED");
				SendCode(id, user);
				return Results.Text("OK");
			case "bal":
				return Results.Text(user.Balance.ToString());
			case "cat":
				return Results.Text(string.Join("\n", books.Select(b =>
					$"{b.Id}|{b.Name}|{b.Desc}|{PageCount(b)}|{b.Price}|" +
					(user.Owned.TryGetValue(b.Id, out DateTime dt) ? dt.ToString("yyyy-MM-dd") : ""))));
			case "own":
				int.TryParse(form["bookId"], out int bookId);
				Book book = books.FirstOrDefault(b => b.Id == bookId);
				if (book == null) return Results.NotFound();
				if (!user.Owned.ContainsKey(book.Id))
				{
					if (user.Balance < book.Price) return Results.Text("not enough credits", statusCode: 402);
					user.Balance -= book.Price;
					user.Owned.Add(book.Id, DateTime.Today);
				}
				return Results.Text(user.Balance.ToString());
			default:
				return Results.BadRequest();
		}
	}

	/// <summary>
	/// A zip of the book folder's files, for a book that is free, owned, or covered by the balance.
	/// </summary>
	private IResult Download(int id, string uid, int bookId, string bookName)
	{
		Book book = books.FirstOrDefault(b => b.Id == bookId && b.Name == bookName);
		User user = FindUser(id, uid);
		if (book == null) return Results.NotFound();
		if (user == null) return Results.Text("unknown user", statusCode: 403);
		if (book.Price > 0 && !user.Owned.ContainsKey(book.Id) && user.Balance < book.Price)
		{
			return Results.Text("not paid", statusCode: 402);
		}
		var zipped = new MemoryStream();
		using (var zip = new ZipArchive(zipped, ZipArchiveMode.Create, true))
		{
			foreach (string file in Directory.GetFiles(Path.Combine(catalogDir, book.Name)))
			{
				string name = Path.GetFileName(file);
				if (name != "cover-sm.jpg" && name != "pages.jpg") zip.CreateEntryFromFile(file, name);
			}
		}
		return Results.File(zipped.ToArray(), "application/zip", book.Name + ".zip");
	}
}
