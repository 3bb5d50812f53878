/*
 * Draws a text watermark onto images with GDI+, and loads, marks and saves image files singly or
 * in a batch. The text, font, colors, offsets, position and shadow settings live in private fields
 * behind properties. Mark(Image) reads them, measures the text, works out a start point from the
 * position, and draws an optional shadow and then the text. Mark(string) checks the path and
 * extension, loads the file and turns indexed-pixel images into a full-color bitmap before calling
 * Mark(Image). The MarkAndSave overloads add a save-folder check and write the result under the
 * source's file name; the array overload raises the start, progress and completed events around
 * the loop.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;

namespace Renteria.Drawing
{
	/// <summary>
	/// Receives the zero-based index of the file that was just saved in MarkAndSave(string[]), not
	/// a count or a percentage.
	/// </summary>
	public delegate void MarkProgressChangedDelegate(int value);
	/// <summary>
	/// The start and completed events both pass DateTime.Now, taken just before the loop and just
	/// after it.
	/// </summary>
	public delegate void MarkCompletedDelegate(DateTime completeTime);
	public delegate void MarkStartDelegate(DateTime startTime);

	/// <summary>
	/// WaterMarkPosition 水印位置
	/// </summary>
	public enum WaterMarkPosition
	{
		/// <summary>
		/// 左上
		/// </summary>
		LeftTop=0,
		/// <summary>
		/// 左下
		/// </summary>
		LeftBottom,
		/// <summary>
		/// 左中
		/// </summary>
		LeftMiddle,
		/// <summary>
		/// 右上
		/// </summary>
		RightTop,
		/// <summary>
		/// 右下
		/// </summary>
		RightBottom,
		/// <summary>
		/// 右中
		/// </summary>
		RightMiddle,
		/// <summary>
		/// 顶中居
		/// </summary>
		TopCenter,
		/// <summary>
		/// 底中居
		/// </summary>
		BottomCenter,
		/// <summary>
		/// 正中间
		/// </summary>
		CenterMiddle,
		/// <summary>
		/// 正中间
		/// </summary>
		MiddleCenter
	}

	/// <summary>
	/// WaterMark 用于设置一个图片的水印
	/// </summary>
	public class WaterMark
	{
		#region events
		/// <summary>
		/// MarkProgressChanged 当文件被一个一个添加水印时触发该事件
		/// </summary>
		[field:NonSerialized]
			public event MarkProgressChangedDelegate MarkProgressChanged;
		/// <summary>
		/// MarkCompleted 当文件添加水印完毕时触发此事件
		/// </summary>
		[field:NonSerialized]
			public event MarkCompletedDelegate MarkCompleted;
		/// <summary>
		/// MarkStart 当开始添加水印时 触发此事件
		/// </summary>
		[field:NonSerialized]
			public event MarkStartDelegate MarkStart;

		#endregion

		#region constructors
		/// <summary>
		/// Each constructor must build the extension list, because Mark and MarkAndSave call
		/// IndexOf on it and a null list would throw.
		/// </summary>
		public WaterMark()
		{			
			SetSupportedFiles();
		}
		/// <summary>
		/// WaterMark 构造函数
		/// </summary>
		/// <param name="imgFileName">To mark the picture's file name</param>
		public WaterMark(string imgFileName)
		{
			SetSupportedFiles();
			ImageFileName=imgFileName;
		}
		/// <summary>
		/// WaterMark 构造函数
		/// </summary>
		/// <param name="imgFileName">To mark the picture's file name</param>
		/// <param name="waterMarkText">Mark string</param>
		public WaterMark(string imgFileName,string waterMarkText)
		{
			SetSupportedFiles();			
			ImageFileName=imgFileName;
			WaterMarkText=waterMarkText;
		}	
		#endregion

		#region private variables
		private bool showShadow=false;
		private Color shadowColor=Color.Gray;
		private string waterMarkText="";
		private Color waterMarkColor=Color.Black;
		/// <summary>
		/// Each instance creates its own 20-point default font.
		/// </summary>
		private Font waterMarkFont=new Font("宋体",20);
		/// <summary>
		/// Gap in pixels from the image edge, applied only on the edges the position is anchored
		/// to; a centered axis ignores it.
		/// </summary>
		private int imgOffsetWidth=4;
		private int imgOffsetHeight=4;
		/// <summary>
		/// Added to the text's start point, so by default the shadow sits 2 pixels right of and 2
		/// pixels below the text.
		/// </summary>
		private int shadowOffsetWidth=2;
		private int shadowOffsetHeight=2;
		private string imgFileName;
		private string savePath;
		private WaterMarkPosition position=WaterMarkPosition.RightBottom;
		/// <summary>
		/// Holds lowercase extensions with a leading dot, matched against FileInfo.Extension after
		/// lowercasing.
		/// </summary>
		private ArrayList supportedFiles;
		#endregion

		#region public properties	
		#region WaterMark Settings
		/// <summary>
		/// ShowShadow 是否显示水印的阴影
		/// </summary>
		public bool ShowShadow
		{
			set{showShadow=value;}
			get{return showShadow;}
		}
		/// <summary>
		/// ShadowColor 水印的阴影颜色
		/// </summary>
		public Color ShadowColor
		{
			set{shadowColor=value;}
			get{return shadowColor;}
		}
		/// <summary>
		/// WaterMarkText 水印文本
		/// </summary>
		public string WaterMarkText
		{
			set{waterMarkText=value;}
			get{return waterMarkText;}
		}
		/// <summary>
		/// WaterMarkColor 水印文本颜色
		/// </summary>
		public Color WaterMarkColor
		{
			set{waterMarkColor=value;}
			get{return waterMarkColor;}
		}
		/// <summary>
		/// WaterMarkFont 水印文本字体
		/// </summary>
		public Font WaterMarkFont
		{
			set{waterMarkFont=value;}
			get{return waterMarkFont;}
		}		
		/// <summary>
		/// ImageOffsetWidth 水印与图像边框的宽度偏移
		/// </summary>
		public int ImageOffsetWidth
		{
			set{imgOffsetWidth=value;}
			get{return imgOffsetWidth;}
		}			
		/// <summary>
		/// ImageOffsetHeight 水印与图像边框的高度偏移
		/// </summary>
		public int ImageOffsetHeight
		{
			set{imgOffsetHeight=value;}
			get{return imgOffsetHeight;}
		}
		/// <summary>
		/// ShadowOffsetWidth 水印阴影与水印文本的宽度偏移
		/// </summary>
		public int ShadowOffsetWidth
		{
			set{shadowOffsetWidth=value;}
			get{return shadowOffsetWidth;}
		}
		/// <summary>
		/// ShadowOffsetHeight 水印阴影与水印文本的高度偏移
		/// </summary>
		public int ShadowOffsetHeight
		{
			set{shadowOffsetHeight=value;}
			get{return shadowOffsetHeight;}
		}		
		#endregion

		#region Image

		/// <summary>
		/// ImageFileName 对给文件打水印
		/// </summary>
		public string ImageFileName
		{
			get{return imgFileName;}
			set{imgFileName=value;}
		}
		/// <summary>
		/// SavePath 当文件有水印后的保存路径
		/// </summary>
		public string SavePath
		{
			get{return savePath;}
			set{savePath=value;}
		}

		#endregion

		#region WaterMark Position
		/// <summary>
		/// TextPosition 水印位置
		/// </summary>
		public WaterMarkPosition TextPosition
		{
			set{position=value;}
			get{return position;}
		}
		#endregion
		
		#region For Files
		/// <summary>
		/// SupportedFiles 属性，支持的文件扩展名列表
		/// </summary>
		public ArrayList SupportedFiles
		{
			// Returns the list itself, so adding or removing entries changes which files Mark and
			// MarkAndSave accept.
			get{return supportedFiles;}
		}
		#endregion

		#endregion		

		#region private methods

		//设置文本的位置偏移
		private PointF StartPoint(float imgWidth,float imgHeight,float strWidth,float strHeight
			,WaterMarkPosition position,int offsetWidth,int offsetHeight)			
		{
			PointF p=new PointF();
			float x;
			float y;
			// Every enum value has a case; only a cast value outside the enum leaves p at (0,0).
			// Example for a 400x300 image, 100x20 text and offsets of 4: RightBottom gives
			// x=400-100-4=296 and y=300-20-4=276, and the centered cases give x=(400-100)/2=150
			// and y=(300-20)/2=140.
			switch(position)
			{
				case WaterMarkPosition.BottomCenter:
					x=(imgWidth-strWidth)/2;
					y=imgHeight-strHeight-offsetHeight;
					p.X=x;p.Y=y;
					break;
				case WaterMarkPosition.LeftBottom:
					x=offsetWidth;
					y=imgHeight-strHeight-offsetHeight;
					p.X=x;p.Y=y;
					break;
				case WaterMarkPosition.LeftMiddle:
					x=offsetWidth;
					y=(imgHeight-strHeight)/2;
					p.X=x;p.Y=y;
					break;
				case WaterMarkPosition.LeftTop:
					x=offsetWidth;
					y=offsetHeight;
					p.X=x;p.Y=y;
					break;
				case WaterMarkPosition.RightBottom:
					x=imgWidth-strWidth-offsetWidth;
					y=imgHeight-strHeight-offsetHeight;
					p.X=x;p.Y=y;
					break;
				case WaterMarkPosition.RightMiddle:
					x=imgWidth-strWidth-offsetWidth;
					y=(imgHeight-strHeight)/2;
					p.X=x;p.Y=y;
					break;
				case WaterMarkPosition.RightTop:
					x=imgWidth-strWidth-offsetWidth;
					y=offsetHeight;
					p.X=x;p.Y=y;
					break;
				case WaterMarkPosition.TopCenter:
					x=(imgWidth-strWidth)/2;
					y=offsetHeight;
					p.X=x;p.Y=y;
					break;
				case WaterMarkPosition.MiddleCenter:
					x=(imgWidth-strWidth)/2;
					y=(imgHeight-strHeight)/2;
					p.X=x;p.Y=y;
					break;
				case WaterMarkPosition.CenterMiddle:
					x=(imgWidth-strWidth)/2;
					y=(imgHeight-strHeight)/2;
					p.X=x;p.Y=y;
					break;
			}
			return p;
		}
		//设置水印阴影的偏移
		private PointF ShadowStartPoint(PointF point,int offsetWidth,int offsetHeight)
		{			
			// Shifts only the point; the shadow uses the same text, font and format, so it is an
			// offset copy of the text.
			return new PointF(){X=point.X+offsetWidth,Y=point.Y+offsetHeight};
		}
		//设置水印文本格式
		private StringFormat StringFormat(WaterMarkPosition position)
		{
			StringFormat format=new StringFormat();
			switch(position)
			{
				// LeftMiddle, RightMiddle and MiddleCenter draw the text vertically. CenterMiddle
				// is not listed and stays horizontal, which is the only difference between the two
				// centered values.
				case WaterMarkPosition.LeftMiddle:
				case WaterMarkPosition.RightMiddle:
				case WaterMarkPosition.MiddleCenter:
					format.FormatFlags=StringFormatFlags.DirectionVertical;
					break;
				default:
					break;
			}
			return format;
		}
		//设置支持打印水印的文件格式
		private void SetSupportedFiles()
		{
			supportedFiles=new ArrayList();
			supportedFiles.Add(".jpg");
			supportedFiles.Add(".gif");
			supportedFiles.Add(".bmp");
			supportedFiles.Add(".png");
		}

		//获得文本所占的SizeF
		private SizeF StringSize(Image img,string str,Font font,StringFormat strFormat)
		{
			// Measures with the same format that DrawString will use, so for vertical text the
			// width and height already describe the vertical layout that StartPoint positions.
			Graphics g=Graphics.FromImage(img);
			SizeF strSize=g.MeasureString(str,font,PointF.Empty,strFormat);
			g.Dispose();
			return strSize;
		}

		/// <summary>
		/// The raisers check for null, so calling them with no subscribers does nothing.
		/// </summary>
		private void onMarkProgressChanged(int value)
		{
			if(null!=MarkProgressChanged)
				MarkProgressChanged(value);
		}
		private void onMarkCompleted(DateTime completeTime)
		{
			if(null!=MarkCompleted)
				MarkCompleted(completeTime);
		}
		private void onMarkStart(DateTime startTime)
		{
			if(null!=MarkStart)
				MarkStart(startTime);
		}
		#endregion		
		#region Mark
		/// <summary>
		/// Mark 对指定的img添加水印
		/// </summary>
		/// <param name="img">要添加水印的图像</param>
		public void Mark(Image img)
		{
			try
			{
				// Graphics.FromImage throws on images with an indexed pixel format. Mark(string)
				// converts those first, but callers passing an Image directly must do it
				// themselves; the failure then arrives wrapped by the catch below.
				Graphics g=Graphics.FromImage(img);				
				StringFormat format=StringFormat(TextPosition);
				SizeF strSize=StringSize(img,WaterMarkText,WaterMarkFont,format);				
				PointF p=StartPoint(img.Width,img.Height,strSize.Width,strSize.Height,position
				,ImageOffsetWidth,ImageOffsetHeight);				
				// The shadow is drawn before the text so that the text covers it where they
				// overlap.
				if(ShowShadow)
				{
					using(SolidBrush shadowBrush=new SolidBrush(ShadowColor))
						g.DrawString(WaterMarkText,WaterMarkFont,shadowBrush,ShadowStartPoint(p,ShadowOffsetWidth,ShadowOffsetHeight),format);
				}
				using(SolidBrush brush=new SolidBrush(WaterMarkColor))
					g.DrawString(WaterMarkText,WaterMarkFont,brush,p,format);
				g.Dispose();
				format.Dispose();
				
			}
			catch(System.Exception ex)
			{
				// Wraps any failure with the original exception kept as the inner exception.
				throw new Exception("对图片设置水印时出错\n"+ex.Message,ex);
			}
		}
		/// <summary>
		/// Mark 对指定文件添加水印
		/// </summary>
		/// <param name="fileName">文件的完整路径名</param>
		/// <returns>Image 添加水印后的图像</returns>
		public Image Mark(string fileName)
		{
			// Returns a new Image the caller owns and must dispose.
			if(fileName==string.Empty)
			{
				throw new System.IO.FileNotFoundException("找不到指定的文件，请设置ImageFileName属性。");
			}
			System.IO.FileInfo fileInfo=new System.IO.FileInfo(fileName);
			if(!fileInfo.Exists)
			{
				throw new System.IO.FileNotFoundException("找不到指定的文件，请检查是否存在["+fileName+"]文件");
			}
			// Lowercasing makes the check case-insensitive: ".JPG" passes, but ".jpeg" is not in
			// the list and is rejected.
			if(supportedFiles.IndexOf(fileInfo.Extension.ToLower())==-1)
				throw new System.NotSupportedException(fileInfo.Extension+"格式的文件不受支持");

			// Image.FromFile keeps the file open until the image is disposed.
			System.Drawing.Image img=Image.FromFile(fileName);
			// GDI+不能在索引像素格式（如GIF）的图像上创建Graphics，所以在它的全彩色副本上添加水印
			if((img.PixelFormat&PixelFormat.Indexed)!=0)
			{
				Image source=img;
				// new Bitmap(Image) makes a 32-bit ARGB copy, which GDI+ can draw on; disposing
				// the source releases the loaded file.
				img=new Bitmap(source);
				source.Dispose();
			}
			try
			{
				this.Mark(img);
			}
			catch
			{
				// On failure the image is disposed here, since the caller never receives it.
				img.Dispose();
				throw;
			}
			return img;
		}
		/// <summary>
		/// Mark 对指定文件添加水印并另存
		/// </summary>
		/// <param name="fileName">原始文件的完整路径名</param>
		/// <param name="savePath">另存到的指定路径</param>
		/// <param name="position">水印位置</param>
		/// <returns>Image 添加水印后的图像</returns>
		public Image MarkAndSave(string fileName,string savePath,WaterMarkPosition position)		
		{
			if(fileName==string.Empty)
			{
				throw new System.IO.FileNotFoundException("找不到指定的文件，请设置ImageFileName属性。");
			}
			if(savePath==string.Empty)
			{
				throw new System.IO.DirectoryNotFoundException("找不到指定的路径，请设置SavePath属性");
			}
			System.IO.FileInfo fileInfo=new System.IO.FileInfo(fileName);
			if(!fileInfo.Exists)
			{
				throw new System.IO.FileNotFoundException("找不到指定的文件，请检查是否存在["+fileName+"]文件");
			}
			// The save folder must already exist; it is not created.
			if(!Directory.Exists(savePath))
				throw new System.IO.FileNotFoundException("找不到指定的路径，请检查是否存在["+savePath+"]路径");
			if(supportedFiles.IndexOf(fileInfo.Extension.ToLower())==-1)
				throw new System.NotSupportedException(fileInfo.Extension+"格式的文件不受支持");

			// Stores the position in the property, so it also applies to later calls that use
			// TextPosition.
			this.TextPosition=position;
			System.Drawing.Image	img=this.Mark(fileName);				
			// The output name is the source file's name, added to the folder. For example,
			// "C:\in\a.jpg" saved to "D:\out" becomes "D:\out\a.jpg".
			savePath=Path.Combine(savePath,Path.GetFileName(fileName));
			// 全彩色副本（见Mark）的RawFormat是MemoryBmp，要按原文件的格式保存
			if(img.RawFormat.Guid==ImageFormat.MemoryBmp.Guid)
				using(Image source=Image.FromFile(fileName))
					img.Save(savePath,source.RawFormat);
			else
				img.Save(savePath);
			// The saved image is still returned and the caller owns it; the array overload
			// disposes each one at once.
			return img;
		}
		/// <summary>
		/// MarkAndSave 对指定文件添加水印并另存
		/// </summary>
		/// <param name="fileName">原始文件的完整路径名</param>
		/// <returns>Image 添加水印后的图像</returns>
		public Image MarkAndSave(string fileName)		
		{
			// Uses the SavePath and TextPosition properties for the folder and position.
			return this.MarkAndSave(fileName,this.SavePath,this.TextPosition);
		}
		/// <summary>
		/// MarkAndSave 对ImageFileName属性中的文件添加水印并另存
		/// 文件名等于ImageFileName属性，文件的路径等于SavePath属性。
		/// </summary>
		/// <returns>Image 添加水印后的图像</returns>
		public Image MarkAndSave()		
		{
			// Marks the file named by ImageFileName, so that property must be set first.
			return this.MarkAndSave(this.ImageFileName,this.SavePath,this.TextPosition);
		}
		/// <summary>
		/// MarkAndSave 对多个文件添加水印
		/// </summary>
		/// <param name="fileNames">文件完整路径名数组</param>
		public void MarkAndSave(string[] fileNames)		
		{
			// With an empty array only the start and completed events fire.
			onMarkStart(DateTime.Now);
			for(int i=0;i<fileNames.Length;i++)
			{
				try
				{
					// A file that throws anywhere in loading, marking or saving is skipped with no
					// progress event, so the reported indices can have gaps.
					MarkAndSave(fileNames[i]).Dispose();		
					onMarkProgressChanged(i);
				}
				catch(System.Exception){}				
			}
			onMarkCompleted(DateTime.Now);
		}
		#endregion		
	}
}
