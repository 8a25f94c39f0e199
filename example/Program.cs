// Plays the COM client's part: creates KFdRegin and calls it as a desktop client would.
// Usage: dotnet run --project example -- HOST PORT USER PASSWORD [VALUE ...]
using System;
using System.Linq;
using KFdReginBD;

var regin = new KFdRegin();
regin.Set_Appserver(args[0], args[1]);
int result = regin.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
Console.WriteLine("ProgramLogin: " + result + " " + error);
if (result == 1)
    return;
Console.WriteLine("BuscarFechaServidor: " + regin.BuscarFechaServidor());
regin.Generic(args.Skip(4).ToArray<object>(), out object values);
foreach (var value in (object[])values)
    Console.WriteLine("Generic: " + value);
regin.Dispose();
