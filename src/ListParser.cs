/*
 * Shows the contents of a DataSet chosen in the editor during a debug break. The selected text is
 * wrapped in a cast-and-GetXml expression for C# or VB, evaluated by the debugger, unescaped, and
 * passed with the selection to a ListView window.
 */
using System;

//引用的内容
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;//dte2

namespace ListWatch
{
	internal class ListParser
	{
		/// <summary>
		/// One shared instance; GetParser ignores its arguments after the first call.
		/// </summary>
		static ListParser _parser;
		DTE2 _applicationObject;
		AddIn _addInInstance;

		//***定义-构造
		private ListParser(DTE2 ApplicationObject, AddIn AddInInstance) 
		{ 
			_applicationObject = ApplicationObject; 
			_addInInstance = AddInInstance; 
		}

        public static ListParser GetParser(DTE2 ApplicationObject, AddIn AddInInstance)
		{
			if (_parser ==null)
				_parser = new ListParser(ApplicationObject,AddInInstance) ;
			return _parser ;
		}

		public void ShowParser()
		{
			try
			{
				//(1)
				string strSelection ; 
				// A missing document or non-text selection throws here and is reported by the
				// catch below.
				strSelection = ((EnvDTE.TextSelection)_applicationObject.ActiveDocument.Selection).Text ;

				//**判断选择
				if (strSelection.Length <=0)
				{
					MessageBox.Show("请选择表达式之后再查看！") ;
					return ;
				}

				
				string strExpr = null;
				Expression exprXml;

				//(2)
				string strLanguage =GetLanguage();
				strExpr=GetExpressionEvaluation(strLanguage,strSelection);

				// The debugger evaluates with auto-expand rules and waits at most 1500 ms.
				exprXml=_applicationObject.Debugger.GetExpression(strExpr,true, 1500);//  1000ms =1s

				//**处理
				//***解析-成功的-显示对话框
				if (exprXml.IsValidValue)
				{
					ListView view = new ListView();
					view.LoadXmlData(strSelection,ParseXML(exprXml.Value)); 
					view.Show();
				}
				else
				{
					MessageBox.Show("表达式的类型不是DataSet，不能查看！") ;
				}

			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		//***解析--是哪种语言---vb就vb.....
		private string GetLanguage()
		{
			string docPath = _applicationObject.ActiveDocument.FullName;
			// E.g. "Form1.CS" gives "cs"; other extensions yield null.
			string docExtension=Path.GetExtension(docPath).Replace(".", "").ToLower() ;

			if(docExtension=="cs"||docExtension=="vb")
				return docExtension;
			else
				return null;
			
		}
		//***解析--得到命令
		private string GetExpressionEvaluation(string strLanguage,string textSelection)
		{
			string strExpr = null;
			switch(strLanguage)
				{
				case "cs":
					// Selection "ds" becomes "((System.Data.DataSet)ds).GetXml()".
					strExpr = "((System.Data.DataSet)" + textSelection + ").GetXml()";
					break;
				case "vb":
					// Selection "ds" becomes "ctype(ds,System.Data.DataSet).GetXml()".
					strExpr = "ctype(" + textSelection + ",System.Data.DataSet).GetXml()";
					break;
				}

			return strExpr ;
			
		}

		//(3)--转为正确-数据-正确的格式
		private string ParseXML(string strXML)
		{
			// The debugger shows string values quoted and escaped, e.g. "<a>\r\n</a>" with outer
			// quotes; these steps restore the raw XML.
			strXML = strXML.Trim(new Char[]{'\"'});

			//**换行&格式 -改回去
			strXML = strXML.Replace("\\r\\n", "\r\n");
			strXML = strXML.Replace("\\\"", "\"");
			return strXML;
		}

	}
}
