/*
 * Opens COM1 at 115200 baud when the dialog loads and waits for bytes to arrive. When they arrive,
 * it stores them as an uppercase hex string in a value named Key under a fixed subkey of
 * HKLM\SOFTWARE\Apps, along with several fixed install values. It then writes a confirmation text
 * back over the port and closes the port. The close button closes the port and the form; the
 * dialog has no control box, so that button is its way out.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;


namespace Trans
{
	public class Frm_Trans : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Shared by three handlers: the load handler opens it, the receive handler reads, replies
		/// and closes it, and the close button closes it.
		/// </summary>
		private System.IO.Ports.SerialPort serialPort1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btn_close;

		public Frm_Trans()
		{
			//
			// Windows Form Designer 支持所必需的
			//
			InitializeComponent();
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.btn_close = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// serialPort1
			// 
			this.serialPort1.BaudRate = 115200;
			this.serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort1_DataReceived);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(36, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(188, 20);
			this.label1.Text = "下载完密钥后关闭此界面";
			// 
			// btn_close
			// 
			this.btn_close.Location = new System.Drawing.Point(152, 158);
			this.btn_close.Name = "btn_close";
			this.btn_close.Size = new System.Drawing.Size(72, 39);
			this.btn_close.TabIndex = 6;
			this.btn_close.Text = "关闭";
			this.btn_close.Click += new System.EventHandler(this.btn_close_Click);
			// 
			// Frm_Trans
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(320, 240);
			this.ControlBox = false;
			this.Controls.Add(this.btn_close);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Frm_Trans";
			this.Text = "uKey密钥下载";
			this.Load += new System.EventHandler(this.Frm_Trans_Load);
			this.ResumeLayout(false);
		}

		#endregion

		private void btn_close_Click(object sender, System.EventArgs e)
		{
			this.serialPort1.Close();
			this.Close();			
		}
    
        /// <summary>
        /// 串口数据接收
        /// </summary>
        private void serialPort1_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)	
		{
			try
			{
				if(!this.serialPort1.IsOpen) 
				{
					return;
				}    
				// Pauses the receive thread so bytes still in transit can reach the buffer before
				// BytesToRead is sampled; bytes arriving after the read raise another event and
				// are handled separately.
				Thread.Sleep(300);
                int vLen = this.serialPort1.BytesToRead;
				if(vLen>0) 
				{
					byte[] bBuff = new byte[vLen];
					int rLen =this.serialPort1.Read(bBuff,0,vLen);
				  
					if(rLen>0)
					{

						//将密钥写入注册表
						RegistryKey LMachine = Registry.LocalMachine;
						RegistryKey Softwares = LMachine.OpenSubKey("SOFTWARE",true);
						if(Softwares!=null)
						{
							RegistryKey Apps = Softwares.OpenSubKey("Apps",true);
							if(Apps==null) 
							{
								Apps = Softwares.CreateSubKey("Apps");
							}

							RegistryKey thisApp =Apps.OpenSubKey("Prolific PL-2303 Driver",true);
							if(thisApp==null)
							{
								thisApp = Apps.CreateSubKey("Prolific PL-2303 Driver");
							}

                            thisApp.SetValue("Instl",1);
                            thisApp.SetValue("CmdFile", "\\Flash Disk\\Prolific PL-2303 Driver.DAT");
                            thisApp.SetValue("CabFile", "\\Flash Disk\\ce_pl-2303-x_mipsii_1008.CAB");
                            thisApp.SetValue("InstlDirCnt", 0);
                            thisApp.SetValue("InstallDir", "\\Flash Disk");
                            thisApp.SetValue("InstlDir", "\\Flash Disk");


							// Stores the received bytes as hex without separators, e.g. bytes 0x1A
							// 0x2B become "1A2B"; Func.GetKey reads this value back.
							thisApp.SetValue("Key",BitConverter.ToString(bBuff).Replace("-",""));

							// Each key is flushed before it is closed, so the values are committed
							// to the registry.
							thisApp.Flush();
							Apps.Flush();
							Softwares.Flush();
							thisApp.Close();
							Apps.Close();
                            Softwares.Close();

                            MessageBox.Show("密钥下载成功,请点击【关闭】按钮");

							// The reply is encoded with the system default code page, so its bytes
							// depend on the device locale; closing the port afterwards means no
							// further key is received until the form loads again.
							byte[] sSend = System.Text.Encoding.Default.GetBytes("密钥下载成功");
							this.serialPort1.Write(sSend,0,sSend.Length);
							this.serialPort1.Close();
                           

						}


						
					}
					else
					{
						byte[] sSend = System.Text.Encoding.Default.GetBytes("密钥下载成功");
						this.serialPort1.Write(sSend,0,sSend.Length);
					}
				  
				}
				

			}
			catch(Exception ex)
			{
				// Exceptions on the receive thread, such as registry access failures or a port
				// closed mid-read, are reported here instead of propagating.
				MessageBox.Show("COM1取应答错误:"+ex.ToString());
			}
		}

		private void Frm_Trans_Load(object sender, System.EventArgs e)
		{
			try
			{
				//open the port COM1
				this.serialPort1.Close();
				// The port is closed first because SerialPort rejects a PortName change while
				// open.
				this.serialPort1.PortName = "COM1";
				this.serialPort1.BaudRate = 115200;
				this.serialPort1.Open();
			}
			catch
			{
				// On failure the form stays up with the port closed, so no data will be received.
				MessageBox.Show("串口打开错误。");
			}

		}
    }







	
}
