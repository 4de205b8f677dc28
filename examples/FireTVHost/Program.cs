// Does the host's part for phfiretv: loads the settings file given as the argument, enables the
// plug-in, passes each line of standard input ("<name>" or "<name> <text>") to PHPI_Command and
// prints its result, then disables and closes the plug-in at the end of the input.
using System;
using PH_FireTV;

IPHFireTV plugin = new phfiretv();
string id = "FIRETV1";
string settings = args[0];

plugin.PHPI_Init(0, 1, ref id);
plugin.PHPI_InitData(ref settings);
Console.WriteLine(plugin.PHPI_GetPIInfo() + " " + plugin.PHPI_GetPIVersion() + ", status " + plugin.PHPI_Status());
plugin.PHPI_Enable();
Console.WriteLine("status " + plugin.PHPI_Status());

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] parts = line.Split(' ', 2);
    string name = parts[0];
    string text = parts.Length > 1 ? parts[1] : "";
    int.TryParse(text, out int number);
    Console.WriteLine(name + ": " + plugin.PHPI_Command(0, number, 0, ref name, ref text));
}

plugin.PHPI_Disable();
plugin.PHPI_Close();
Console.WriteLine("status " + plugin.PHPI_Status());
