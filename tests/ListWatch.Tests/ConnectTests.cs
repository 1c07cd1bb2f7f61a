/*
 * Each test drives a new Connect through one static stub Host. The constructor resets the host's
 * commands, locale, window, debugger mode and document, then connects and asserts that no message
 * box appeared, so every test starts with the command registered. Message boxes are caught by a
 * timer that records each open form's text and closes the form, which lets the blocked call
 * return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using VisualStudio;
using Xunit;

namespace ListWatch.Tests
{
	/// <summary>每个作业一个测试，经替身宿主调用Connect</summary>
	public class ConnectTests
	{
		/// <summary>
		/// The stub forms a command's full name from the add-in's ProgID, a dot and the short name
		/// given at registration.
		/// </summary>
		const string Name = "ListWatch.Connect.ListWatch";
		// ListParser只保留第一次得到的宿主，所以各测试共用一个
		static readonly Host host = new Host("ListWatch.Connect");
		Connect connect = new Connect();

		public ConnectTests()
		{
			// The host is static, so state left by an earlier test is cleared before connecting
			// again.
			host.Commands.Clear();
			host.LocaleID = 1033;
			host.WindowType = vsWindowType.vsWindowTypeDocument;
			host.Mode = dbgDebugMode.dbgBreakMode;
			host.Document = "Form1.cs";
			Assert.Empty(Messages(OnConnection));
		}

		void OnConnection()
		{
			Array custom = new object[0];
			connect.OnConnection(host.DTE, ext_ConnectMode.ext_cm_Startup, host.AddIn, ref custom);
		}

		bool Exec(string command)
		{
			object varIn = null, varOut = null;
			bool handled = false;
			connect.Exec(command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
			return handled;
		}

		/// <summary>运行action，记下并关掉其间弹出的消息框</summary>
		static List<string> Messages(Action action)
		{
			List<string> texts = new List<string>();
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
				{
					// The text is read from the non-public field msgbox_text, and closing the form
					// ends the modal box.
					texts.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
					form.Close();
				}
			};
			timer.Start();
			// The action runs on this thread, and the timer can tick only because the open message
			// box runs a modal loop.
			action();
			timer.Dispose();
			return texts;
		}

		[Fact]
		public void Load()
		{
			Assert.Equal(new[] { "Tools", "Code Window" }, host.Commands[Name]);

			// 再次注册的ArgumentException被吞掉
			connect = new Connect();
			Assert.Empty(Messages(OnConnection));
			Assert.Single(host.Commands);
			// Reconnecting adds no second command and no further controls.
			Assert.Equal(2, host.Commands[Name].Count);

			host.Commands.Clear();
			host.LocaleID = 1031;
			// Under locale 1031, Connect reports that the command's resource name was not found
			// and registers nothing.
			Assert.Equal(new[] { "找不到命令的资源名！" }, Messages(OnConnection));
			Assert.Empty(host.Commands);
		}

		[Theory]
		[InlineData(vsWindowType.vsWindowTypeDocument, dbgDebugMode.dbgBreakMode, vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled)]
		[InlineData(vsWindowType.vsWindowTypeDocument, dbgDebugMode.dbgDesignMode, vsCommandStatus.vsCommandStatusUnsupported)]
		[InlineData(vsWindowType.vsWindowTypeToolWindow, dbgDebugMode.dbgBreakMode, vsCommandStatus.vsCommandStatusUnsupported)]
		public void CommandState(vsWindowType window, dbgDebugMode mode, vsCommandStatus expected)
		{
			host.WindowType = window;
			host.Mode = mode;
			// Latched is not among the expected results, so the assertion shows that QueryStatus
			// overwrote the value.
			vsCommandStatus status = vsCommandStatus.vsCommandStatusLatched;
			object text = null;
			connect.QueryStatus(Name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			Assert.Equal(expected, status);
		}

		[Theory]
		[InlineData("Form1.cs")]
		[InlineData("Module1.vb")]
		public void ViewDataSet(string document)
		{
			DataSet dataSet = new DataSet();
			// A quoted name checks that quotes survive the string literal the stub builds and the
			// add-in reads back.
			dataSet.ReadXml(new System.IO.StringReader("<Shop><Customer><Name>\"李四\"</Name></Customer><Customer><Name>张三</Name></Customer><Order><Id>10</Id></Order></Shop>"));
			host.Locals["ds"] = dataSet;
			host.Document = document;
			host.Selection = "ds";

			bool handled = false;
			Assert.Empty(Messages(() => handled = Exec(Name)));
			Assert.True(handled);
			// The view is the first open form, and disposing it keeps it from reaching later
			// tests.
			using (Form view = Application.OpenForms[0])
			{
				Assert.Equal("ds", view.Text);
				DataSet shown = (DataSet)((DataGrid)view.Controls[0]).DataSource;
				Assert.Equal("\"李四\"", shown.Tables["Customer"].Rows[0]["Name"]);
				Assert.Equal(2, shown.Tables["Customer"].Rows.Count);
				Assert.Equal("10", shown.Tables["Order"].Rows[0]["Id"]);
			}
		}

		[Fact]
		public void ViewErrors()
		{
			host.Locals["n"] = 5;
			host.Selection = "";
			// An empty selection and a non-DataSet local each give one message, and an unknown
			// command is left unhandled.
			Assert.Equal(new[] { "请选择表达式之后再查看！" }, Messages(() => Exec(Name)));
			host.Selection = "n";
			Assert.Equal(new[] { "表达式的类型不是DataSet，不能查看！" }, Messages(() => Exec(Name)));
			Assert.False(Exec("Other.Command"));
		}

		[Theory]
		[InlineData(ext_DisconnectMode.ext_dm_UserClosed, false)]
		[InlineData(ext_DisconnectMode.ext_dm_HostShutdown, true)]
		public void Unload(ext_DisconnectMode mode, bool kept)
		{
			Array custom = new object[0];
			connect.OnDisconnection(mode, ref custom);
			// A user close deletes the command, while host shutdown keeps it.
			Assert.Equal(kept, host.Commands.ContainsKey(Name));
		}
	}
}
