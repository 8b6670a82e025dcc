/*
 * Tests Func.GetDestStr with the registry key absent and present, and checks that Frm_Trans stores
 * a key arriving over a socat pty pair. All three share one HKLM key: the first two clear or set
 * it themselves, and the third polls it until it holds the uKey value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Trans;
using Xunit;


namespace Trans.Tests
{
	// 只有这一个测试类，测试依次运行
	public class TransTests
	{
		const string strAppKey = "SOFTWARE\\Apps\\Prolific PL-2303 Driver";
		const string strStoredKey = "0123456789ABCDEFFEDCBA9876543210";
		const string strUKeyKey = "00112233445566778899AABBCCDDEEFF";

		[Fact]
		public void GetDestStr_NoKey_AsksForDownload()
		{
			Registry.LocalMachine.DeleteSubKeyTree(strAppKey, false);

			string strDest;
			Assert.False(new Func().GetDestStr("12345678", out strDest));
			Assert.Equal("请下载密钥后试用！", strDest);
		}

		[Fact]
		public void GetDestStr_StoredKey_EnciphersTno()
		{
			RegistryKey thisApp = Registry.LocalMachine.CreateSubKey(strAppKey);
			thisApp.SetValue("Key", strStoredKey);
			thisApp.Close();

			string strDest;
			Assert.True(new Func().GetDestStr("12345678", out strDest), strDest);
			// Expects two 8-byte blocks in hex joined by '|': a random block, then the cipher.
			Assert.Matches("^[0-9A-F]{16}\\|[0-9A-F]{16}$", strDest);

			string[] strParts = strDest.Split('|');
			TripleDES tdes = TripleDES.Create();
			tdes.Mode = CipherMode.ECB;
			tdes.Padding = PaddingMode.None;
			// 32 hex digits give a 16-byte, two-key TripleDES key.
			tdes.Key = HexToBytes(strStoredKey);
			byte[] bRandom = HexToBytes(strParts[0]);
			// The random block enciphered under the stored key becomes the single-DES key for the
			// terminal number, which at eight ASCII bytes is exactly one block, so no padding is
			// needed.
			byte[] bDist = tdes.CreateEncryptor().TransformFinalBlock(bRandom, 0, 8);

			DES des = DES.Create();
			des.Mode = CipherMode.ECB;
			des.Padding = PaddingMode.None;
			des.Key = bDist;
			byte[] bTno = Encoding.ASCII.GetBytes("12345678");
			byte[] bCipher = des.CreateEncryptor().TransformFinalBlock(bTno, 0, 8);
			Assert.Equal(BitConverter.ToString(bCipher).Replace("-", ""), strParts[1]);
		}

		[Fact]
		public void FrmTrans_KeyFromUKey_IsStored()
		{
			// socat 的 pty 对：COM1 给 Frm_Trans，uKey 是设备那一端（先删掉上次留下的链接）
			File.Delete("COM1");
			File.Delete("uKey");
			Process socat = Process.Start("socat", "pty,link=COM1,raw,echo=0 pty,link=uKey,raw,echo=0");
			try
			{
				// Waits at most 50 × 100 ms = 5 s for socat to create the link.
				for (int i = 0; i < 50 && !File.Exists("uKey"); i++)
					Thread.Sleep(100);

				// 在后台线程显示：串口打不开时的 MessageBox 不会挡住测试
				Thread thShow = new Thread(() => new Frm_Trans().Show());
				thShow.IsBackground = true;
				thShow.Start();
				// Join stops waiting after 5 s; being a background thread, it cannot keep the
				// process alive.
				thShow.Join(5000);
				byte[] bKey = HexToBytes(strUKeyKey);
				// Bytes written at the uKey end come out at COM1, where the form reads them.
				using (FileStream fs = new FileStream("uKey", FileMode.Open, FileAccess.Write))
					fs.Write(bKey, 0, bKey.Length);

				string strKey = null;
				for (int i = 0; i < 50 && strKey != strUKeyKey; i++)
				{
					Thread.Sleep(100);
					RegistryKey thisApp = Registry.LocalMachine.OpenSubKey(strAppKey);
					strKey = thisApp == null ? null : (string)thisApp.GetValue("Key");
				}
				Assert.Equal(strUKeyKey, strKey);
			}
			finally
			{
				// Stops socat even when an assertion fails.
				socat.Kill();
			}
		}

		static byte[] HexToBytes(string strHex)
		{
			// Two hex digits per byte, so "0A1B" gives {0x0A, 0x1B}; an odd trailing digit is
			// dropped.
			byte[] bBuff = new byte[strHex.Length / 2];
			for (int i = 0; i < bBuff.Length; i++)
				bBuff[i] = Convert.ToByte(strHex.Substring(i * 2, 2), 16);
			return bBuff;
		}
	}
}
