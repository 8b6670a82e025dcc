// SerialPort.cs: System.IO.Ports.SerialPort 的替身，只在非 Windows（Mono）下编入 Trans。
// Mono 6.8 的 SerialPort 从不触发 DataReceived，Frm_Trans 便收不到 uKey 的密钥；
// 这里把 PortName 当文件打开（./COM1，socat 的 pty），后台线程读到数据后触发 DataReceived。
// 只有 Frm_Trans 用到的成员。
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;


namespace System.IO.Ports
{
	internal class SerialPort : Component
	{
		private FileStream fsPort;
		private List<byte> lstBuff = new List<byte>();

		public event SerialDataReceivedEventHandler DataReceived;

		public SerialPort(IContainer container)
		{
			container.Add(this);
		}

		/// <summary>
		/// BaudRate is only stored in this stub; the .NET class applies it to the port.
		/// </summary>
		public int BaudRate { get; set; }

		public string PortName { get; set; }

		public bool IsOpen
		{
			get { return fsPort != null; }
		}

		public int BytesToRead
		{
			get { lock (lstBuff) return lstBuff.Count; }
		}

		public void Open()
		{
			// 不带缓冲：带缓冲的 FileStream 在 pty 上写时会把读到的字节再写出去
			fsPort = new FileStream(PortName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			Thread thRead = new Thread(ReadLoop);
			thRead.IsBackground = true;
			thRead.Start(fsPort);
		}

		public void Close()
		{
			if (fsPort != null)
			{
				fsPort.Close();
				fsPort = null;
			}
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			lock (lstBuff)
			{
				count = Math.Min(count, lstBuff.Count);
				lstBuff.CopyTo(0, buffer, offset, count);
				lstBuff.RemoveRange(0, count);
			}
			return count;
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			fsPort.Write(buffer, offset, count);
			fsPort.Flush();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Close();
			}
			base.Dispose(disposing);
		}

		private void ReadLoop(object oStream)
		{
			FileStream fs = (FileStream)oStream;
			byte[] bBuff = new byte[4096];
			try
			{
				int rLen;
				while (fs == fsPort && (rLen = fs.Read(bBuff, 0, bBuff.Length)) > 0)
				{
					lock (lstBuff)
					{
						lstBuff.AddRange(new ArraySegment<byte>(bBuff, 0, rLen));
					}
					if (DataReceived != null)
					{
						// Raises the event with null arguments, unlike .NET, which passes a
						// SerialDataReceivedEventArgs.
						DataReceived(this, null);
					}
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
