/*
 * Builds a token for a terminal number from the key that the transfer form stored in the registry.
 * A fresh 8-byte random value and the stored key are passed to the native GetCalcDistKey routine,
 * which fills a 16-byte derived key. That key and the terminal number's bytes then go to the
 * native Single_des routine. The result is returned as the random value's hex, a pipe and the
 * 8-byte output as hex; failures become a false return with a message in the output string.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;




namespace Trans
{
    public class Func
    {
        [DllImport("desproc.dll", SetLastError = true)]
        static extern void Single_des(byte[] src, byte[] inputMKey, byte[] dest, int fEncrypt);

        [DllImport("desproc.dll", SetLastError = true)]
        static extern void GetCalcDistKey(byte[] inputData_A, byte[] inputMKey, int nKeyLen, byte[] DestKey);


        /// <summary>
        /// Parses hex text into bytes, ignoring spaces and left-padding odd lengths with a zero,
        /// e.g. "ABC" becomes "0ABC" and yields 0x0A 0xBC; a non-hex pair makes Convert.ToByte
        /// throw.
        /// </summary>
        private byte[] StrToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString = "0" + hexString;
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }


        /// <summary>
        /// Returns 8 bytes from the cryptographic generator as 16 uppercase hex digits without
        /// separators.
        /// </summary>
        private string GetRandom()
        {
            byte[] bRandom = new byte[8];
            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            rng.GetBytes(bRandom);
            return BitConverter.ToString(bRandom).Replace("-", "");
        }

        private bool GetKey(out string strDest)
        {
            try
            {
                RegistryKey LMachine = Registry.LocalMachine;
                RegistryKey thisApp = LMachine.OpenSubKey("SOFTWARE\\Apps\\Prolific PL-2303 Driver", true);
                if (thisApp != null)
                {
                    // A missing Key value yields an empty string with a true result.
                    strDest = (string)thisApp.GetValue("Key", "");
                }
                else
                {
                    strDest = "请下载密钥后试用！";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                strDest = ex.Message;
                return false;
            }
        }


        private bool GetEnstr(string strTno, out string strDest)
        {
            try
            {
                string strRandom = GetRandom();
                string strKey;
                if (!GetKey(out strKey))
                {
                    strDest = strKey;
                    return false;
                }

                byte[] bDistKey = new byte[16];
                byte[] bCipher = new byte[8];
                // The 8 random bytes and the key bytes parsed from the stored hex go in with a
                // length argument of 2; the native routine writes into the 16-byte buffer.
                GetCalcDistKey(StrToHexByte(strRandom), StrToHexByte(strKey), 2, bDistKey);
                // The terminal number is encoded with the default code page, and bCipher holds 8
                // bytes, so the hex after the pipe is 16 digits.
                Single_des(Encoding.Default.GetBytes(strTno), bDistKey, bCipher, 1);
                strDest = strRandom + "|" + BitConverter.ToString(bCipher).Replace("-", ""); 
                return true;
               
            }
            catch (Exception ex)
            {
                strDest = ex.Message;
                return false;
            }


        }

        /// <summary>
        /// Public entry point; it also catches anything GetEnstr lets escape, so callers only get a
        /// bool and a message.
        /// </summary>
        public bool GetDestStr(string strTno, out string strDest)
        {
            try
            {
                return GetEnstr(strTno, out strDest);

            }
            catch (Exception ex)
            {
                strDest = ex.Message;
                return false;
            }


        }
    }

    
}
