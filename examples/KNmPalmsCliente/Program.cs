// Does the COM client's part: KNmPalmsCliente host port user password provider
using System;
using KNmPalmsBD;

// Every call below goes to the server named by args[0] and args[1].
var palms = new KNmPalms();
palms.Set_Appserver(args[0], args[1]);
// A result of 0 means logged in. Only then are providers and rows read; any other result is
// printed with its error text.
int resultado = palms.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
Console.WriteLine(resultado + " " + error);
if (resultado == 0)
{
    Console.WriteLine(palms.AS_GetProviderNames());
    object parametros = DBNull.Value, owner = null;
    foreach (object[] fila in (object[])palms.AS_GetRecords(args[4], -1, out _, 0, "", ref parametros, ref owner))
        Console.WriteLine(string.Join("\t", fila));
}
// This is reached only if no call above threw.
palms.Dispose();
