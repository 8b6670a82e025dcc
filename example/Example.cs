/*
 * Shows Frm_Trans until closed, then prints GetDestStr's success flag and output for the first
 * command-line argument.
 */
using System;
using System.Windows.Forms;
using Trans;


namespace Example
{
	class Example
	{
		/// <summary>
		/// 先下载密钥，再取终端号的密文
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(new Frm_Trans());

			string strDest;
			bool bRet = new Func().GetDestStr(args[0], out strDest);
			Console.WriteLine(bRet + " " + strDest);
		}
	}
}
