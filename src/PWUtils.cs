/*
 * Helpers for handing strings to native code and for looking up localized text, where
 * GetLocalizedString creates a shared ResourceManager for the LocalizableStrings resources on
 * first use and keeps it in a static field.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PWProvider;
using System.Runtime.InteropServices;

namespace Bentley.OpenPlantSDK.PWApiExt
{
    class PWUtils
    {
        private static System.Resources.ResourceManager _resourceManager = null;
        public unsafe static char* ConvertStringToWchar(string str)
        {
            // The returned buffer is owned by the caller, who must release it with
            // Marshal.FreeHGlobal.
            IntPtr ptr = Marshal.StringToHGlobalUni(str);

            return (char*)ptr.ToPointer();            
        }

        [return: MarshalAs(UnmanagedType.U2)]
        public static char ConvertStringToWchartest(string str)
        {
            // Convert.ToChar accepts only a one-character string and throws otherwise.
            return Convert.ToChar(str);
        }
        public static string GetLocalizedString(string Key)
        {
            if (null == Key)
                return null;
            if (0 == Key.Length)
                return "";

            if (null == _resourceManager)
            {
                try
                {
                    _resourceManager = new System.Resources.ResourceManager("LocalizableStrings", System.Reflection.Assembly.GetExecutingAssembly());
                }
                catch (System.Exception)
                {
                    // Don't throw an exception if we encounter a problem
                }
            }

            if (null == _resourceManager)
                return string.Format("XX-{0}-XX", Key);

            // Get the string from the resource file
            string Localized = _resourceManager.GetString(Key);
            // A missing key is marked rather than raising an error, so key Title with no entry
            // gives XX-Title-XX.
            return (null != Localized) ? Localized : string.Format("XX-{0}-XX", Key);
        }
    }
}
