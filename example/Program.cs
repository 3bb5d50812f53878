/*
 * Watermarks one image with the given text, optionally at a named position, and saves it into the
 * given folder. It then prints the saved path and the size of the image's large associated icon.
 * It exits with 2 when arguments are missing and 1 when any step fails.
 */
using System;
using System.IO;
using Renteria.Drawing;

namespace Renteria.Drawing.Example
{
	/// <summary>
	/// 示例：Example.exe IMAGE FOLDER TEXT [POSITION]
	/// 给IMAGE添加水印文本TEXT，另存到FOLDER
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if(args.Length<3)
			{
				Console.Error.WriteLine("用法：Example.exe IMAGE FOLDER TEXT [POSITION]");
				return 2;
			}
			try
			{
				WaterMark mark=new WaterMark(args[0],args[2]);
				mark.SavePath=args[1];
				if(args.Length>3)
					mark.TextPosition=(WaterMarkPosition)Enum.Parse(typeof(WaterMarkPosition),args[3]);
				mark.MarkAndSave().Dispose();
			}
			catch(Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
			Console.WriteLine("已保存到 "+Path.Combine(args[1],Path.GetFileName(args[0])));
			Console.WriteLine("大图标 "+IconHandler.GetAssociatedIcon(args[0],IconSize.Large).Size);
			return 0;
		}
	}
}
