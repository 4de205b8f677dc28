/*
 * Implements the host's plug-in contract by keeping one long-lived cmd.exe child and writing adb
 * command lines to its standard input. PHPI_InitData must run before PHPI_Enable, because it loads
 * the device address, the adb folder and the kill flag from the settings file. PHPI_Enable starts
 * the child, connects to the device and opens a remote shell, so later lines written to sw run on
 * the device. PHPI_Command turns key names and text into key-event lines, and PHPI_Disable writes
 * the closing lines, ends the child and, when the kill flag is set, briefly runs a second shell to
 * stop the adb server.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

namespace PH_FireTV
{
    public class phfiretv : IPHFireTV
    {
        /// <summary>
        /// Host window handle from PHPI_Init, the target of SendMessage in ph_formula.
        /// </summary>
        private int hPwrHome;
        /// <summary>
        /// Sent as the wParam of each ph_formula message.
        /// </summary>
        private Int16 iIndex;
        private string sPHID;
        /// <summary>
        /// 0 means disabled and 1 enabled; PHPI_Command refuses to write anything unless this is 1.
        /// </summary>
        private Int16 iStatus;
        /// <summary>
        /// Reused by every ph_formula call and overwritten by the host's reply.
        /// </summary>
        private PHConstants.COPYDATASTRUCT cds = new PHConstants.COPYDATASTRUCT();
        private string sINIpath;
        private string sIP;
        private string sADBpath;
        /// <summary>
        /// False until set by the "kill" setting or by the "killserver" command; it decides whether
        /// Enable and Disable stop the adb server.
        /// </summary>
        private bool bKill;
        /// <summary>
        /// process and sw exist only between PHPI_Enable and PHPI_Disable.
        /// </summary>
        private Process process;
        private StreamWriter sw;

        /// <summary>
        /// Returns the number of characters copied, so with the empty default a missing or empty
        /// key gives 0.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(string lpAppName,
           string lpKeyName, string lpDefault, StringBuilder lpReturnedString,
           int nSize, string lpFileName);

        /// <summary>
        /// Only stores the host handle, index and ID and starts disabled; no settings or process
        /// yet.
        /// </summary>
        public short PHPI_Init(int hPH, Int16 iI, ref string sID)
        {
            hPwrHome = hPH;
            iIndex = iI;
            sPHID = sID;
            iStatus = 0;
            return 0;
        }

        public double PHPI_SDKVersion()
        {
            return (1.2);
        }

        public string PHPI_GetPIVersion()
        {
            return "1.2";
        }

        public string PHPI_GetPIInfo()
        {
            return "PowerHome FireTV ADB plugin";
        }

        public Int16 PHPI_Enable()
        {
            // cmd.exe runs in sADBpath so the bare "adb" in each line can be found in that folder.
            process = new Process();
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.WorkingDirectory = sADBpath;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            // With standard input redirected, each sw.WriteLine acts as one typed command line.
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            sw = process.StandardInput;
            // Enabled only once the child has started, so a failed start leaves commands refused.
            iStatus = 1;
            if (bKill == true)
            {
                sw.WriteLine("adb kill-server"); // just in case
            }
            sw.WriteLine("adb start-server");
            sw.WriteLine("adb connect " + sIP);
            // From here on, lines read from standard input go to the device shell. ":5555" is
            // appended, so sIP must hold the host without a port.
            sw.WriteLine("adb -s " + sIP + ":5555 shell");
            // Returns at once, without waiting for any of these commands to finish.
            return 0;
        }

        public Int16 PHPI_Disable()
        {
            // Repeated Disable calls do nothing, and sw is not touched if Enable never ran.
            if (iStatus == 0)
                return 0;

            iStatus = 0;
            sw.WriteLine("adb disconnect " + sIP);
            if (bKill == true)
            {
                sw.WriteLine("adb kill-server");
            }
            // "exit" and closing sw end the input; Kill then ends cmd whether or not those lines
            // have finished.
            sw.WriteLine("exit");
            sw.Close();

            process.Kill();
            process.Close();
            process.Dispose();

            // The second cmd runs from the adb folder, and the /k string runs kill-server only if
            // disconnect succeeds because of "&&".
            if (bKill == true)
            {
                process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.WorkingDirectory = sADBpath;
                process.StartInfo.Arguments = "/k \"adb disconnect " + sIP + "&&adb kill-server\"";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                // /k keeps cmd open, so after 200 ms the child is killed instead of waited for.
                System.Threading.Thread.Sleep(200);  //give it time to issue disconnect and kill-server
                process.Kill();
                process.Close();
                process.Dispose();
            }
            return 0;
        }

        public Int16 PHPI_Status()
        {
            return iStatus;
        }

        /// <summary>
        /// sData is the settings file path; it is trimmed and each key is read from the [settings]
        /// section. A missing key leaves that field's earlier value, and values longer than the
        /// 256-character buffer are cut. For example kill=Yes becomes "yes" and sets bKill, while
        /// kill=2 clears it.
        /// </summary>
        public Int16 PHPI_InitData(ref string sData)
        {
            int nChars = 256;
            StringBuilder sbtemp = new StringBuilder(nChars);
            string defaultStr = "";

            sINIpath = sData.Trim();

            if(GetPrivateProfileString("settings", "ip", defaultStr, sbtemp, nChars, sINIpath) != 0)
            {
                // The ip value is filtered by f_safeaddress before it is placed in any command
                // line.
                sIP = f_safeaddress(sbtemp.ToString());
            }
            if (GetPrivateProfileString("settings", "adbpath", defaultStr, sbtemp, nChars, sINIpath) != 0)
            {
                sADBpath = sbtemp.ToString();
            }
            if (GetPrivateProfileString("settings", "kill", defaultStr, sbtemp, nChars, sINIpath) != 0)
            {
                string skill = sbtemp.ToString().ToLower();
                if ((skill.CompareTo("yes") == 0) || (skill.CompareTo("1") == 0))
                {
                    bKill = true;
                }
                else
                {
                    bKill = false;
                }
            }
            return 0;
        }

        /// <summary>
        /// Nothing is released here; process cleanup happens only in PHPI_Disable.
        /// </summary>
        public Int16 PHPI_Close()
        {
            return 0;
        }

        /// <summary>
        /// Only the lower-cased sData1 picks the action, and the lower-cased text is written back
        /// to the caller through ref. sData2 is used only by "key", and lCmd and lData2 are
        /// ignored. "SUCCESS" means the line was written, not that the device acted on it.
        /// </summary>
        public string PHPI_Command(Int32 lCmd, Int32 lData1, Int32 lData2, ref string sData1, ref string sData2)
        {
            int x;
         
            if (iStatus != 1)
            {
                return "*ERROR* - Disabled";
            }

            sData1 = sData1.ToLower();

            switch (sData1)
            {
                case "killserver":  //special command to not kill the server when disabling pi
                    // lData1 of 0 clears the flag and any other value sets it, which changes what
                    // the next PHPI_Disable does.
                    if(lData1 == 0)
                    {
                        bKill = false;
                    }
                    else
                    {
                        bKill = true;
                    }
                    break;
                case "up":
                    // Each named key writes exactly one key-event line with a fixed code.
                    sw.WriteLine("input keyevent 19");
                    break;
                case "down":
                    sw.WriteLine("input keyevent 20");
                    break;
                case "left":
                    sw.WriteLine("input keyevent 21");
                    break;
                case "right":
                    sw.WriteLine("input keyevent 22");
                    break;
                case "select":
                case "enter":
                    sw.WriteLine("input keyevent 66");
                    break;
                case "back":
                    sw.WriteLine("input keyevent 4");
                    break;
                case "home":
                    sw.WriteLine("input keyevent 3");
                    break;
                case "menu":
                    sw.WriteLine("input keyevent 82");
                    break;
                case "play":
                case "pause":
                    sw.WriteLine("input keyevent 85");
                    break;
                case "prev":
                    sw.WriteLine("input keyevent 88");
                    break;
                case "next":
                    sw.WriteLine("input keyevent 87");
                    break;
                case "power":
                    sw.WriteLine("input keyevent 26");
                    break;
                case "volup":
                    sw.WriteLine("input keyevent 24");
                    break;
                case "voldn":
                    sw.WriteLine("input keyevent 25");
                    break;
                case "key":
                    // Types text one character at a time. Lower-casing first means 'A' and 'a'
                    // send the same code.
                    sData2 = sData2.ToLower();
                    for (int i = 0; i < sData2.Length; i++)
                    {
                        x = sData2[i];
                        // Letters 'a' to 'z' (97 to 122) drop by 68, so 'a' gives 29 and 'z' gives
                        // 54.
                        if((x >= 97) && (x <= 122))
                        {
                            x -= 68;
                        }
                        else if ((x >= 48) && (x <= 57))
                        {
                            x -= 41;
                        }
                        else if((x >= 40) && (x <= 41))
                        {
                            // '(' and ')' give the keypad parenthesis codes 162 and 163.
                            x += 122;
                        }
                        else if(x == 42)
                        {
                            x = 17;
                        }
                        else if (x == 35)
                        {
                            x = 18;
                        }
                        else if (x == 44)
                        {
                            x = 55;
                        }
                        else if (x == 46)
                        {
                            x = 56;
                        }
                        else if (x == 9)
                        {
                            x = 61;
                        }
                        else if (x == 32)
                        {
                            x = 62;
                        }
                        else if (x == 45)
                        {
                            x = 69;
                        }
                        else if(x == 61)
                        {
                            x = 70;
                        }
                        else if(x == 92)
                        {
                            x = 73;
                        }
                        else if(x == 59)
                        {
                            x = 74;
                        }
                        else if(x == 39)
                        {
                            x = 75;
                        }
                        else if(x == 47)
                        {
                            x = 76;
                        }
                        else if(x == 64)
                        {
                            x = 77;
                        }
                        else if (x == 43)
                        {
                            x = 81;
                        }
                        else
                        {
                            // Any other character, such as '!' or a non-ASCII letter, is skipped
                            // and sends nothing.
                            continue;
                        }
                        sw.WriteLine("input keyevent " + x.ToString());
                    }
                    break;
                case "delete":
                    sw.WriteLine("input keyevent 67");
                    break;
                case "tab":
                    sw.WriteLine("input keyevent 61");
                    break;
                default:
                    // An unknown name returns the error text and writes no line.
                    return "*ERROR* - Invalid key";
            }

            return "SUCCESS";
        }

        /// <summary>
        /// Returns an empty string for every system command.
        /// </summary>
        public string PHPI_SysCommand(Int32 lCmd, Int32 lData1, Int32 lData2, ref string sData1, ref string sData2)
        {
            return "";
        }

        /// <summary>
        /// Every request gets the same page naming the ID from PHPI_Init; the request arguments are
        /// ignored.
        /// </summary>
        public string PHPI_WebCmd(ref string sAction, Int16 iAuth, ref string sB64Auth, ref string sIP, ref string sParms)
        {
            string sHTML = "<html><head><title>Not Supported</title></head>" +
                "<body><h2>No supported web pages for PowerHome Plugin: " + sPHID + "</h2></body></html>";

            return sHTML;
        }

        /// <summary>
        /// Sends sFormula to the host window with lType in dwData and iIndex as wParam. A nonzero
        /// result is read as the address of a reply struct, which is copied into cds. When the
        /// result is zero, the returned lpData is still sFormula.
        /// </summary>
        private string ph_formula(ref string sFormula, int lType)
        {
            int nLen;

            cds.dwData = lType;
            cds.cbData = sFormula.Length;
            cds.lpData = sFormula;

            nLen = PHConstants.SendMessage(hPwrHome, 74, iIndex, ref cds);
            if (nLen != 0)
            {
                cds = (PHConstants.COPYDATASTRUCT)Marshal.PtrToStructure(new IntPtr(nLen), typeof(PHConstants.COPYDATASTRUCT));
            }

            return cds.lpData;
        }

        private string f_fixquotes(string sData)
        {
            // Replaces each single quote with a fixed escape text and leaves all other characters
            // unchanged.
            sData = sData.Replace("'", "~h7E~h27");
            return sData;
        }

        private string f_safeaddress(string sAddr)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in sAddr)
            {
                if (char.IsLetterOrDigit(ch) || ch == '.' || ch == '-' || ch == ':' || ch == '_')
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }


    }
}
