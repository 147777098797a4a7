using System;
using System.IO;
using System.Diagnostics;
using System.Management;
using System.Xml;
using System.Threading;

namespace MelreRel
{ 
    /// <summary>
    /// Copies the task template, puts the enclosure serial number in for the placeholders, and
    /// registers the copy with schtasks; the copy is kept only if registration reports success.
    /// </summary>
    class Program
    {
        private static string PathRoot = @"C:\Program Files (x86)\MTS\OBMENO-Pilot\InstallDaten";
        private static string PathRoot1 = @"C:\obmeno-pilot-data\OBMENO-Pilot";
        private static string File = "OBMENO-Pilot.xml";
        private static string File1 = "OBMENO-Pilot1.xml";
        private static string Path = System.IO.Path.Combine(PathRoot,File);
        private static string Path1 = System.IO.Path.Combine(PathRoot1, File1);
        private static string TEST = "";
        static void Main(string[] args)
        { 
            if (System.IO.File.Exists(Path)) //überprüfen, ob sich eine xml-Datei in dem Installpfad befindet. Diese wird von uns als Vorlage genutzt.
            {
                XML(); // Aufruf von XML
                //befehl zum erstellen des zeitplanes
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "schtasks.exe";
                startInfo.WorkingDirectory = PathRoot1;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                // The relative file name is resolved against WorkingDirectory, so it must match
                // File1, and XML() must have saved the copy to PathRoot1 before this runs.
                startInfo.Arguments = "/Create /XML " + File1 + " /tn OBMENO-Pilot";

                process.StartInfo = startInfo;
                process.Start();

                // schtasks reports success on standard output and errors on standard error; both are
                // read to their end before the result is checked.
                TEST += process.StandardOutput.ReadToEnd();
                using (StreamReader errorObject = process.StandardError)
                {
                    TEST += errorObject.ReadToEnd();
                }

                Console.WriteLine(TEST); //Ausgabe und error hier ausgegeben
                //test auf Erfolgreich, bei Misserfolg löschen der XML-Kopie
                if (!TEST.Contains("ERFOLGREICH"))
                {
                    // The copy stays only when the captured text contains "ERFOLGREICH".
                    System.IO.File.Delete(Path1);                    
                }

                process.Close();
            }

            // The exit code is always 0, whether registration succeeded or the template was
            // missing.
            Environment.Exit(0); //schließt das Consolenfenster, in welchem das Programm ausgeführt wird
        }

        private static void XML()
        {
            string serialNumber = string.Empty; // wird auf leeren String gesetzt
            var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_SystemEnclosure"); //greift auf die Daten im Betriebssystem zu.
            // With several enclosures the last serial number wins; with none, or none reported, it is
            // empty, and the placeholders are then replaced by an empty string.
            foreach (ManagementObject obj in searcher.Get()) { serialNumber = Convert.ToString(obj["SerialNumber"]); } //liest die Seriennummer des Gehäuses aus den WMI-Daten des Rechners aus.

            //load XML
            XmlDocument document = new XmlDocument();
            document.Load(Path);

            // ändert im Pfad XML (Zeitplan) den Author und Computernamen
            //in der Vorlage:
            //             Computer1 = Author
            //             Computer2 = Principle_UserID
            XmlNode root = document.DocumentElement;
            // Only the root's grandchildren are checked, so Author and Principal must sit exactly
            // two levels below the root, and UserId directly under Principal.
            foreach (XmlNode childnode in root.ChildNodes)
            {
                
                foreach (XmlNode secondlevelchildnode in childnode.ChildNodes)
                {
                    //name des Author-Tags der XML setzen
                    if (secondlevelchildnode.Name == "Author") 
                    {
                        // Replace changes every occurrence of the placeholder, not only the first.
                        secondlevelchildnode.InnerText = secondlevelchildnode.InnerText.Replace("Computer1",serialNumber); 
                     }
                    //name in UserId im Tag Prinzipiep der XML speichern
                    if (secondlevelchildnode.Name == "Principal") //Tag Prinzipal innerhalb der XML. Darunter befindet sich der Tag Prinzipienid
                        {
                        foreach (XmlNode user in secondlevelchildnode.ChildNodes)
                        {
                            if (user.Name == "UserId")
                            {
                                user.InnerText = user.InnerText.Replace("Computer2", serialNumber);
                            }
                        }
                    }
                }
             }

            //wenn das Verzeichnis für die Kopie nicht vorhanden ist, wird dieses erstellt
            if (!Directory.Exists(PathRoot1))
                Directory.CreateDirectory(PathRoot1);

            // Delete and create Copy - Kopie wird gelöscht, falls vorhanden
            if (System.IO.File.Exists(Path1))
                System.IO.File.Delete(Path1);
            // Save writes to PathRoot1, which is created above if it is missing.
            document.Save(Path1); // legt die Kopie der XML-Datei ab.
            document = null;
            Thread.Sleep(1000); //Programm pausiert 1 Sekunde lang
        }    
    }
}
