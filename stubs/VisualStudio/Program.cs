// 替身的启动：代Visual Studio加载外接程序、查询并执行命令、卸载。
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using EnvDTE;
using Extensibility;

namespace VisualStudio
{
	static class Program
	{
		/// <summary>用法：VisualStudio.exe DOCUMENT SELECTION [DATASET.xml]</summary>
		static void Main(string[] args)
		{
			// 像Visual Studio一样，按旁边的ListWatch.AddIn加载外接程序
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			XmlDocument addIn = new XmlDocument();
			addIn.Load(Path.Combine(folder, "ListWatch.AddIn"));
			string progID = addIn.GetElementsByTagName("FullClassName")[0].InnerText;
			Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, addIn.GetElementsByTagName("Assembly")[0].InnerText));
			IDTExtensibility2 connect = (IDTExtensibility2)assembly.CreateInstance(progID);
			string command = progID + ".ListWatch";

			Host host = new Host(progID);
			Array custom = new object[0];
			connect.OnConnection(host.DTE, ext_ConnectMode.ext_cm_Startup, host.AddIn, ref custom);
			Console.WriteLine("controls: " + (host.Commands.ContainsKey(command) ? string.Join(", ", host.Commands[command]) : "none"));

			// 打开文档、选中表达式、调试器暂停在局部变量为DataSet处
			host.Document = Path.GetFullPath(args[0]);
			host.Selection = args[1];
			if (args.Length > 2)
			{
				DataSet dataSet = new DataSet();
				dataSet.ReadXml(args[2]);
				host.Locals[args[1]] = dataSet;
			}
			IDTCommandTarget target = (IDTCommandTarget)connect;
			vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
			object text = null, varIn = null, varOut = null;
			// Exec follows whatever status this returns, whereas Visual Studio runs only an
			// enabled command.
			target.QueryStatus(command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			Console.WriteLine("status: " + status);
			bool handled = false;
			target.Exec(command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
			if (Application.OpenForms.Count > 0)
				Application.Run(Application.OpenForms[0]);

			// The stub always disconnects as UserClosed; Visual Studio passes HostShutdown when it
			// exits.
			connect.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
			Console.WriteLine(host.Commands.ContainsKey(command) ? "command kept" : "command deleted");
		}
	}
}
