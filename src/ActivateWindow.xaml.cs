/*
 * Checks an activation entry against a key and, on a match, records the license in the registry
 * and updates shared AppInfo state. Button_Click_Confirm reads the UserID and Key text boxes and
 * tries AppInfo.PIN1, PIN2 and PIN3 in that order. For each one, GetEncryptedEmail XORs every
 * character of the UserID text with that number and MD5-hashes the result. The first hash equal to
 * the trimmed Key text picks the edition code "1", "0" or "-1". ActivateLic stores that code under
 * AppInfo.regcode, sets edition, title and limit fields on AppInfo, and closes the window with a
 * true DialogResult.
 */
using Microsoft.Win32;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;


namespace TorroTia
{
    /// <summary>
    /// Interaction logic for ActivateWindow.xaml
    /// </summary>
    public partial class ActivateWindow : Window
    {


        public ActivateWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so a ShowDialog caller sees false and nothing
            // is written.
            this.Close();


        }
        /// <summary>
        /// 验证是否合法
        /// </summary>
        private void Button_Click_Confirm(object sender, RoutedEventArgs e)
        {
            try
            {
                string str1 = UserID.Text;
                // Only an empty box is rejected; whitespace-only text passes and is hashed as
                // typed.
                if (str1.Length <= 0)
                {
                    MessageBox.Show("请填写激活码", "错误");
                    return;
                }

                string str3 = Key.Text;
                if (str3.Length <= 0)
                {
                    MessageBox.Show("请填写网址", "错误");
                    return;
                }

                // Only the Key text is trimmed; the UserID text keeps any spaces, and they change
                // every hash.
                string str2 = str3.Trim();
                // The order of checks decides the edition: if two PINs gave the same hash for an
                // input, the first one listed wins.
                if (GetEncryptedEmail(str1, AppInfo.PIN1) == str2)
                {
                    ActivateLic("1");
                    return;

                }
                else if (GetEncryptedEmail(str1, AppInfo.PIN2) == str2)
                {
                    ActivateLic("0");
                    return;
                }

                else if (GetEncryptedEmail(str1, AppInfo.PIN3) == str2)
                {
                    ActivateLic("-1");
                    return;
                }
                else
                {
                    MessageBox.Show("激活码与网址不匹配，激活码与机器码相关，你没购买此程序或已购买升级版请参考使用说明。", "注册错误");

                    return;

                }
            }
            catch (Exception)
            {
            }
        }

        #region MD5        
        /// <summary>
        /// 对字节型数据进行MD5取HASH
        /// </summary>
        /// <param name="byteInput">字节数组</param>
        /// <returns></returns>
        public string GetMD5Hash(byte[] byteInput)
        {
            string strRtn;
            try
            {
                byte[] hash = new MD5CryptoServiceProvider().ComputeHash(byteInput);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // The "x" format does not pad, so byte 0x0A becomes "a" and 0xAB becomes "ab".
                    // A hash string is therefore 16 to 32 characters, and Key text only matches
                    // hashes formatted this same way.
                    sb.Append(hash[i].ToString("x"));
                }
                return strRtn = sb.ToString();
            }
            catch
            {
                strRtn = "";
            }
            return strRtn;
        }

        /// <summary>
        /// 对字符串型数据进行MD5取HASH
        /// </summary>
        /// <param name="strInput">输入字符串</param>
        /// <returns></returns>
        public string GetMD5Hash(string strInput)
        {
            string strRtn;
            try
            {
                // This overload hashes the UTF-16 bytes of the text, while GetEncryptedEmail
                // passes UTF-8 bytes to the byte overload, so the same text hashes differently by
                // route.
                byte[] input = Encoding.Unicode.GetBytes(strInput);
                byte[] hash = new MD5CryptoServiceProvider().ComputeHash(input);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x"));
                }
                strRtn = sb.ToString();
            }
            catch
            {
                strRtn = "";
            }

            return strRtn;
        }
        #endregion
        #region 机器代码加密等方法        
        /// <summary>
        /// 机器代码加密
        /// </summary>
        /// <param name="strEmailAdd">激活码</param>
        /// <param name="iHashCode">用于异或加密的代码</param>
        /// <returns></returns>
        public string GetEncryptedEmail(string strEmailAdd, int iHashCode)
        {
            int length;
            char[] strCryptCode;
            byte[] bHashCode;
            string strHashCode;
            int j;


            length = strEmailAdd.Length;
            // The cast keeps only the low 16 bits of the int, so 0x12345 becomes 0x2345.
            char cByte = (char)iHashCode;
            strCryptCode = new char[length];  //every char

            for (j = 0; (j < length); j++)
            {
                // Each character is XORed with the same value; for example 'A' (0x41) XOR 0x20
                // gives 'a' (0x61).
                strCryptCode[j] = (char)(strEmailAdd[j] ^ cByte);
            }

            // XORed characters may fall outside ASCII, so UTF-8 can give several bytes per
            // character.
            bHashCode = Encoding.UTF8.GetBytes(strCryptCode);
            strHashCode = GetMD5Hash(bHashCode);

            // Empty output happens only when hashing threw inside GetMD5Hash.
            if (strHashCode.Length > 0)
            {
                return strHashCode;
            }
            else
            {
                MessageBox.Show("Error to produce license code.", "Error");
                return "";
            }

        }

        #endregion

        /// <summary>
        /// 将激活信息写入注册表,并激活程序
        /// </summary>
        /// <param name="data1"></param>
        public void ActivateLic(string data1)
        {
            RegistryKey regKey = null;
            try
            {

                // Opens the subkey or creates it. An exception here skips all AppInfo updates and
                // reaches the swallowing catch in Button_Click_Confirm, so no message appears.
                regKey = Registry.ClassesRoot.CreateSubKey(AppInfo.regcode, true);
                // Stores the untrimmed Key text, which can differ from the value that was checked.
                regKey.SetValue("login", Key.Text);
                regKey.SetValue("dt", data1);
            }
            finally
            {
                // The finally block releases the key even when a SetValue call throws.
                if (regKey != null)

                    regKey.Close();

            }
            // Set before the branches so every known code stays activated; only the fallback
            // branch resets it to false.
            AppInfo.IsActivated = true;
            if (data1 == "1")
            {
                AppInfo.Edition = "[edition 1]";
                // Substring(0, 3) needs a version string of at least three characters; "2.1.0"
                // gives "2.1".
                string title = AppInfo.ProductName + " " + AppInfo.ProductVersion.Substring(0, 3) + " [edition 1]";
                AppInfo.SetTitle(title);
                AppInfo.SetTitle(title);
                AppInfo.LimitNotice = "[limit notice]";
                AppInfo.IsLimited = true;
                AppInfo.IsActivated = true;
            }
            else if (data1 == "0")
            {
                AppInfo.Edition = "[edition 0]";
                string title = AppInfo.ProductName + " " + AppInfo.ProductVersion.Substring(0, 3) + " [edition 0]";
                AppInfo.SetTitle(title);
                AppInfo.SetTitle(title);
                AppInfo.LimitNotice = "[limit notice]";
                AppInfo.IsLimited = true;
                AppInfo.IsActivated = true;
            }

            else if (data1 == "-1")
            {
                AppInfo.Edition = "[edition -1]";
                string title = AppInfo.ProductName + " " + AppInfo.ProductVersion.Substring(0, 3) + " [edition -1]";
                AppInfo.SetTitle(title);
                AppInfo.SetTitle(title);
                // Of the three known codes, only "-1" clears the limit notice and IsLimited.
                AppInfo.LimitNotice = "";
                AppInfo.IsLimited = false;
                AppInfo.IsActivated = true;
            }

            else
            {
                AppInfo.Edition = "[edition none]";
                string title = AppInfo.ProductName + " " + AppInfo.ProductVersion.Substring(0, 3) + " [edition none]";
                AppInfo.SetTitle(title);
                AppInfo.SetTitle(title);
                AppInfo.LimitNotice = "[limit notice none]";
                AppInfo.IsLimited = true;
                AppInfo.IsActivated = false;
            }
            // Every activated code gets "Full", including the limited editions "1" and "0".
            if (AppInfo.IsActivated)
                AppInfo.LicenseType = "Full";
            MessageBox.Show("已成功激活", "激活成功");
            this.DialogResult = true;
            this.Close();
        }
    }

}
