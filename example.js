#define WHO "World"
Console.WriteLine("Hello " + WHO + " at " + DateTime.Now.ToString("u"));
var hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("jsHost"));
Console.WriteLine("SHA256 of jsHost: " + Convert.ToBase64String(hash));
var file = Path.Combine(Path.GetTempPath(), "jsHost.txt");
File.WriteAllText(file, "written by a script");
Console.WriteLine(File.ReadAllText(file));
