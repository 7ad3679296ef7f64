#define WHO "World"
Console.WriteLine("Hello " + WHO + " at " + DateTime.Now.ToString("u"));
var hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("jsHost"));
Console.WriteLine("SHA256 of jsHost: " + Convert.ToBase64String(hash));
File.WriteAllText(Path.Combine(Path.GetTempPath(), "jsHost.txt"), "written by a script");
Console.WriteLine(File.ReadAllText(Path.Combine(Path.GetTempPath(), "jsHost.txt")));
