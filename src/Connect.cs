/*
 * Registers a Visual Studio add-in command and decides when it can run. OnConnection stores the
 * host objects, then, on UI setup or startup, creates the named command and places a button for it
 * first on the Tools menu and on the code window context menu. QueryStatus enables the command
 * only while a document window is active and the debugger is in break mode. Exec hands the work to
 * the shared ListParser instance. The command is deleted only when the user unloads the add-in.
 */
using System;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.IO;//Path

namespace ListWatch
{
  /// <summary>Connect类的摘要说明</summary>
   public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		/// <summary>实现Connect类</summary>
		public Connect(){}

		/// <summary>加载时发生的事情</summary>
		/// <param term='application'>宿主应用程序的根对象</param>
		/// <param term='connectMode'>加载加载项的方式</param>
		/// <param term='addInInst'>加载项对象</param>
		/// <param term='custom'>不会有所应用的数组</param>
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			// These two fields are the only state shared with QueryStatus and Exec, and they are
			// passed on to ListParser, so they must be set before any command call arrives.
			_applicationObject = (DTE2)application;
			_addInInstance = (AddIn)addInInst;
			// Menu controls are created only in these two modes; other connect modes just keep the
			// host references.
			if(connectMode == ext_ConnectMode.ext_cm_UISetup || connectMode == ext_ConnectMode.ext_cm_Startup)
			{
				// AddNamedCommand2 takes this empty array by ref, so it has to be a variable
				// rather than an inline value.
				object []contextGUIDS = new object[] { };

				//控件-分配-好的/*↓*/
				Commands2 commands = (Commands2)_applicationObject.Commands;
				Microsoft.VisualStudio.CommandBars.CommandBars commandBars =
					(Microsoft.VisualStudio.CommandBars.CommandBars)_applicationObject.CommandBars;

				//控件-得到-支持的/*↓*/
				string toolsMenuName;
				try
				{
					// The resource key joins the host locale's language names, e.g. LCID 1033
					// gives "en" + "-" + "ENU" + "Tools" = "en-ENUTools"; any exception here falls
					// back to the English menu name.
					ResourceManager resourceManager = new ResourceManager("ListWatch.CommandBar", Assembly.GetExecutingAssembly());
					CultureInfo cultureInfo = new System.Globalization.CultureInfo(_applicationObject.LocaleID);
						string resourceName = cultureInfo.TwoLetterISOLanguageName + "-" + cultureInfo.ThreeLetterWindowsLanguageName + "Tools";
						toolsMenuName = resourceManager.GetString(resourceName);
					}
					catch
					{
						//找不到支持的区域-显示
						toolsMenuName = "Tools";
					}

				//***判断
					if (toolsMenuName == null)
					{
						// GetString returns null when the key is missing, and then no command or
						// control is created at all.
						MessageBox.Show("找不到命令的资源名！") ;
					}
					else
					{

					//(1)-找到控件-基本的/*↓*/
						Microsoft.VisualStudio.CommandBars.CommandBar menuBarCommandBar = 
							commandBars["MenuBar"];
						// The Tools entry is looked up by its localized caption, which is why the
						// resource name above is needed.
						Microsoft.VisualStudio.CommandBars.CommandBarControl toolsControl = menuBarCommandBar.Controls[toolsMenuName];
						Microsoft.VisualStudio.CommandBars.CommandBarPopup toolsPopup = (Microsoft.VisualStudio.CommandBars.CommandBarPopup)toolsControl;


				//(2)-创建-命令
					try
					{
						// Both status arguments mark the command supported and enabled;
						// QueryStatus later narrows this at run time.
						Command command = commands.AddNamedCommand2(_addInInstance, "ListWatch", "ListWatch", "Executes the command for ListWatch", true,51, ref contextGUIDS, 
							(int)vsCommandStatus.vsCommandStatusSupported+(int)vsCommandStatus.vsCommandStatusEnabled, 
							(int)vsCommandStatus.vsCommandStatusSupported+(int)vsCommandStatus.vsCommandStatusEnabled, vsCommandControlType.vsCommandControlTypeButton);

						//(3)-命令-赋值
						if((command != null) && (toolsPopup != null))
							command.AddControl(toolsPopup.CommandBar, 1);


						//(3)-上下文,选中，右键，加入菜单
						Microsoft.VisualStudio.CommandBars.CommandBar cntxMenuCodeWindowCommandBar = 
							commandBars["Code Window"];
						// Position 1 puts the button at the top of the code window's right-click
						// menu, next to selected text.
						if((command != null) && (cntxMenuCodeWindowCommandBar != null))
							command.AddControl(cntxMenuCodeWindowCommandBar, 1);
						}
						catch (System.ArgumentException)
						{ }
					}
			}
		}

		///<summary>卸载时发生的事情</summary>
		///<param term='disconnectMode'>卸载加载项的方式</param>
		///<param term='custom'>不会有所应用的数组</param>
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
			// Any failure while deleting is shown to the user instead of escaping to the host.
			try
			{
			// On other disconnect modes the command and its controls stay registered for the next
			// session.
			if(disconnectMode == ext_DisconnectMode.ext_dm_UserClosed)
				{
					//整个类中，只有这里才把Command分离开
					Command command = _applicationObject.Commands.Item("ListWatch.Connect.ListWatch", -1);
					if (command!=null) command.Delete();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		
		/// <summary>在加载项集合发生更改时发生</summary>
		/// <param term='custom'>不会有所应用的数组</param>
		public void OnAddInsUpdate(ref Array custom) {}

		/// <summary>在宿主应用程序完成加载时发生</summary>
		/// <param term='custom'>不会有所应用的数组</param>
		public void OnStartupComplete(ref Array custom){}

		/// <summary>在宿主应用程序开始其卸载序列时发生</summary>
		/// <param term='custom'>不会有所应用的数组</param>
		public void OnBeginShutdown(ref Array custom){}
		
		/// <summary>当正在查询的命令是该加载项的命令之一时，将描述状态</summary>
		/// <param term='commandName'>要确定其状态的命令的名称</param>
		/// <param term='neededText'>所需的文本类型(状态信息或通用文本)</param>
		/// <param term='status'>将由当前状态填充的命令状态</param>
		/// <param term='commandText'>此参数值中要求的文本，取决于neededText</param>
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			// Requests for name or status text are left unanswered; only the enable state is
			// computed.
			if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				// Commands with other names are not touched, so their status stays as the host
				// passed it.
				if(commandName == "ListWatch.Connect.ListWatch")
				{
					//文档窗口且调试暂停时才可点
					if(_applicationObject.ActiveWindow != null && _applicationObject.ActiveWindow.Type == vsWindowType.vsWindowTypeDocument)
					{
						Debugger debugger = _applicationObject.Debugger;
						if(debugger != null && debugger.CurrentMode == dbgDebugMode.dbgBreakMode)
						{
							// Returning here keeps the unsupported assignment below from
							// overwriting the enabled state.
							status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
							return;
						}
					}
					// Any other window type or debugger mode hides the command.
					status = vsCommandStatus.vsCommandStatusUnsupported;
				}
			}
		}

		/// <summary>执行命令</summary>
		/// <param term='commandName'>要执行的命令名称</param>
		/// <param term='executeOption'>描述如何执行命令</param>
		/// <param term='varIn'>从调用程序传递到处理程序中的命令处理程序输入</param>
		/// <param term='varOut'>命令处理程序的输出，命令处理程序可以用其来返回值</param>
		/// <param term='handled'>通知调用程序是否执行了命令处理程序</param>
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled) 
		{
			// Defaults to not handled so other options or command names fall through to the host.
			handled = false;
			if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				if(commandName == "ListWatch.Connect.ListWatch")
				{
					ListParser parser =ListParser.GetParser(_applicationObject,_addInInstance);
					parser.ShowParser();
					handled = true;
					return;
				}
			}
		}

		private DTE2 _applicationObject;
		private AddIn _addInInstance;
	}
}
