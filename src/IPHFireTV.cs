/*
 * Lists the entry points the host calls on the plug-in: setup, enable and disable, status and
 * version queries, and three command calls that return text. phfiretv implements each of them.
 */
using System;

namespace PH_FireTV
{
    public interface IPHFireTV
    {
        Int16 PHPI_Init(int hPH, Int16 iI, ref string sID);
        Double PHPI_SDKVersion();
        string PHPI_GetPIVersion();
        string PHPI_GetPIInfo();
        Int16 PHPI_Enable();
        Int16 PHPI_Disable();
        Int16 PHPI_Status();       
        Int16 PHPI_InitData(ref string sData);
        Int16 PHPI_Close();   
        /// <summary>
        /// The text it returns is the result the caller gets, for example "SUCCESS" or an "*ERROR*"
        /// message.
        /// </summary>
        string PHPI_Command(Int32 lCmd, Int32 lData1, Int32 lData2, ref string sData1,  ref string sData2);
        string PHPI_SysCommand(Int32 lCmd, Int32 lData1, Int32 lData2, ref string sData1, ref string sData2);
        string PHPI_WebCmd(ref string sAction, Int16 iAuth, ref string sB64Auth, ref string sIP, ref string sParms);
    }
}
