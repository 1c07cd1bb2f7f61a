// 替身：Visual Studio 的自动化对象（DTE2、命令、命令栏、文档、暂停的调试器），只答外接程序调用的成员。
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudio
{
	/// <summary>宿主的状态，及按成员名作答的自动化对象</summary>
	public class Host
	{
		public int LocaleID = 1033;
		public string ToolsName = "Tools";
		public vsWindowType WindowType = vsWindowType.vsWindowTypeDocument;
		public dbgDebugMode Mode = dbgDebugMode.dbgBreakMode;
		public string Document, Selection;
		public Dictionary<string, object> Locals = new Dictionary<string, object>();
		/// <summary>已注册的命令，及放有其控件的命令栏</summary>
		public Dictionary<string, List<string>> Commands = new Dictionary<string, List<string>>();
		public DTE2 DTE;
		public AddIn AddIn;

		public Host(string progID)
		{
			AddIn = Part<AddIn>((name, args) => progID);
			DTE = Part<DTE2>((name, args) =>
			{
				switch (name)
				{
					case "get_Commands": return Part<Commands2>(CallCommands);
					case "get_CommandBars": return Part<CommandBars>((n, a) => Bar((string)a[0]));
					case "get_LocaleID": return LocaleID;
					case "get_ActiveWindow": return Part<Window>((n, a) => WindowType);
					case "get_ActiveDocument": return Part<Document>((n, a) => n == "get_FullName" ? Document
						: (object)Part<TextSelection>((n2, a2) => Selection));
					case "get_Debugger": return Part<Debugger>((n, a) => n == "get_CurrentMode" ? Mode
						: (object)Evaluate((string)a[0]));
				}
				// Any member not answered above throws NotImplementedException, whereas Visual
				// Studio answers all of its automation members.
				throw new NotImplementedException(name);
			});
		}

		object CallCommands(string name, object[] args)
		{
			string command = name == "Item" ? (string)args[0] : ((AddIn)args[0]).ProgID + "." + args[1];
			if (Commands.ContainsKey(command) == (name == "AddNamedCommand2"))
				throw new ArgumentException(command);
			if (name == "AddNamedCommand2")
				Commands[command] = new List<string>();
			return Part<Command>((n, a) =>
			{
				if (n == "Delete")
					Commands.Remove(command);
				else
					Commands[command].Add(((CommandBar)a[0]).Name);
				return null;
			});
		}

		object Bar(string barName)
		{
			return Part<CommandBar>((n, a) => n == "get_Name" ? barName : (object)Part<CommandBarControls>((n2, a2) =>
			{
				if ((string)a2[0] != ToolsName)
					throw new ArgumentException((string)a2[0]);
				return Part<CommandBarPopup>((n3, a3) => Bar(ToolsName));
			}));
		}

		/// <summary>求ListParser发来的两种表达式：调用局部DataSet的GetXml，答成C#字符串字面量</summary>
		Expression Evaluate(string expression)
		{
			Match match = Regex.Match(expression ?? "", @"^(?:\(\(System\.Data\.DataSet\)(.+)\)|ctype\((.+),System\.Data\.DataSet\))\.GetXml\(\)$", RegexOptions.IgnoreCase);
			object local;
			// Only the two cast-then-GetXml forms naming a stored local are evaluated, and
			// anything else gives an invalid "error" value, whereas the Visual Studio debugger
			// evaluates general expressions.
			DataSet dataSet = match.Success && Locals.TryGetValue(match.Groups[1].Value + match.Groups[2].Value, out local) ? local as DataSet : null;
			string value = dataSet == null ? "error"
				: "\"" + dataSet.GetXml().Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\r\\n") + "\"";
			return Part<Expression>((n, a) => n == "get_IsValidValue" ? dataSet != null : (object)value);
		}

		static T Part<T>(Func<string, object[], object> answer)
		{
			return (T)new Proxy(typeof(T), answer).GetTransparentProxy();
		}

		class Proxy : RealProxy
		{
			Func<string, object[], object> _answer;

			public Proxy(Type type, Func<string, object[], object> answer) : base(type) { _answer = answer; }

			public override IMessage Invoke(IMessage message)
			{
				IMethodCallMessage call = (IMethodCallMessage)message;
				try
				{
					return new ReturnMessage(_answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
				}
				catch (Exception ex)
				{
					return new ReturnMessage(ex, call);
				}
			}
		}
	}
}
