using Microsoft.Win32;
using Trans;
using Xunit;


namespace Trans.Tests
{
	// 只有这一个测试类，测试依次运行
	public class TransTests
	{
		const string strAppKey = "SOFTWARE\\Apps\\Prolific PL-2303 Driver";

		[Fact]
		public void GetDestStr_NoKey_AsksForDownload()
		{
			Registry.LocalMachine.DeleteSubKeyTree(strAppKey, false);

			string strDest;
			Assert.False(new Func().GetDestStr("12345678", out strDest));
			Assert.Equal("请下载密钥后试用！", strDest);
		}
	}
}
