/*
 * Tests watermark drawing, file marking and saving by drawing on white 400x200 images and finding
 * where pixels changed. Each test instance gets its own GUID-named temp folder, which the
 * constructor creates and Dispose deletes recursively, so files made by WhiteFile stay separate
 * between tests. Ink returns the bounding box of the pixels that pass a colour test, and the
 * position, shadow and save tests compare that box with halves of the image and with pixel ranges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Renteria.Drawing.Tests
{
	public class WaterMarkTests:IDisposable
	{
		private readonly string folder=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString());

		public WaterMarkTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder,true);
		}

		//400x200的白色图片
		private static Bitmap WhiteBitmap()
		{
			Bitmap bmp=new Bitmap(400,200);
			using(Graphics g=Graphics.FromImage(bmp))
				g.Clear(Color.White);
			return bmp;
		}

		//在临时文件夹中保存一张白色图片
		private string WhiteFile(string name,ImageFormat format)
		{
			string path=Path.Combine(folder,name);
			using(Bitmap bmp=WhiteBitmap())
				bmp.Save(path,format);
			return path;
		}

		private static bool Dark(Color c)
		{
			// Dark and Red are thresholds rather than exact colours, so anti-aliased edge pixels
			// count only when strongly tinted, and the white background matches neither.
			return c.R<100&&c.G<100&&c.B<100;
		}

		private static bool Red(Color c)
		{
			return c.R>200&&c.G<100&&c.B<100;
		}

		//符合条件的像素所在的矩形，没有则为Rectangle.Empty
		private static Rectangle Ink(Image img,Func<Color,bool> isInk)
		{
			// The cast expects a raster Bitmap, which Image.FromFile gives for the png, jpg and
			// gif files used here.
			Bitmap bmp=(Bitmap)img;
			// The start values are sentinels: if no pixel matches, right stays -1 and the method
			// returns Rectangle.Empty.
			int left=int.MaxValue,top=int.MaxValue,right=-1,bottom=-1;
			for(int y=0;y<bmp.Height;y++)
				for(int x=0;x<bmp.Width;x++)
					if(isInk(bmp.GetPixel(x,y)))
					{
						left=Math.Min(left,x);top=Math.Min(top,y);
						right=Math.Max(right,x);bottom=Math.Max(bottom,y);
					}
			// FromLTRB takes an exclusive right and bottom, hence the +1; a single match at (5,7)
			// gives a 1x1 rectangle at (5,7).
			return right<0?Rectangle.Empty:Rectangle.FromLTRB(left,top,right+1,bottom+1);
		}

		[Fact]
		public void MarkImage_PutsTextWhereTextPositionSays()
		{
			WaterMark mark=new WaterMark{WaterMarkText="水印 Mark",TextPosition=WaterMarkPosition.RightBottom};
			using(Bitmap img=WhiteBitmap())
			{
				mark.Mark(img);
				Rectangle ink=Ink(img,Dark);
				// With RightBottom, all ink must lie in the lower-right quarter and end within 40
				// pixels of both the right and the bottom edge.
				Assert.True(ink.Left>200&&ink.Top>100,"RightBottom ink at "+ink);
				Assert.InRange(ink.Right,360,400);
				Assert.InRange(ink.Bottom,160,200);
			}
			mark.TextPosition=WaterMarkPosition.CenterMiddle;
			using(Bitmap img=WhiteBitmap())
			{
				mark.Mark(img);
				Rectangle ink=Ink(img,Dark);
				// The centre of the ink box must be within 10 pixels of the image centre
				// (200,100).
				Assert.InRange(ink.Left+ink.Width/2,190,210);
				Assert.InRange(ink.Top+ink.Height/2,90,110);
			}
		}

		[Fact]
		public void MarkImage_DrawsShadowOnlyWhenShowShadow()
		{
			// A red shadow keeps shadow pixels apart from the dark text, and with ShowShadow left
			// at its default no red may appear.
			WaterMark mark=new WaterMark{WaterMarkText="水印 Mark",ShadowColor=Color.Red};
			using(Bitmap img=WhiteBitmap())
			{
				mark.Mark(img);
				Assert.Equal(Rectangle.Empty,Ink(img,Red));
			}
			mark.ShowShadow=true;
			using(Bitmap img=WhiteBitmap())
			{
				mark.Mark(img);
				Rectangle text=Ink(img,Dark),shadow=Ink(img,Red);
				Assert.False(shadow.IsEmpty);
				// The shadow must fit inside the text box grown by 4 pixels on each side, so it
				// only sits slightly offset.
				Assert.True(Rectangle.Inflate(text,4,4).Contains(shadow),"shadow "+shadow+" beside text "+text);
			}
		}

		[Fact]
		public void MarkFile_MarksPngAndUpperCaseJpg()
		{
			WaterMark mark=new WaterMark{WaterMarkText="水印"};
			// b.JPG covers an upper-case extension.
			foreach(string file in new[]{WhiteFile("a.png",ImageFormat.Png),WhiteFile("b.JPG",ImageFormat.Jpeg)})
				using(Image img=mark.Mark(file))
					Assert.False(Ink(img,Dark).IsEmpty,file);
		}

		[Fact]
		public void MarkFile_RefusesEmptyMissingAndUnsupportedFiles()
		{
			WaterMark mark=new WaterMark{WaterMarkText="水印"};
			string text=Path.Combine(folder,"a.txt");
			File.WriteAllText(text,"text");
			// An empty path and a missing file both expect FileNotFoundException, while an
			// existing .txt file expects NotSupportedException.
			Assert.Throws<FileNotFoundException>(()=>mark.Mark(""));
			Assert.Throws<FileNotFoundException>(()=>mark.Mark(Path.Combine(folder,"missing.png")));
			Assert.Throws<NotSupportedException>(()=>mark.Mark(text));
		}

		[Fact]
		public void MarkAndSave_SavesMarkedFileIntoFolder()
		{
			string source=WhiteFile("a.jpg",ImageFormat.Jpeg);
			string output=Directory.CreateDirectory(Path.Combine(folder,"out")).FullName;
			WaterMark mark=new WaterMark{WaterMarkText="水印"};
			// This overload must also set TextPosition, as the next line asserts.
			mark.MarkAndSave(source,output,WaterMarkPosition.LeftTop).Dispose();
			Assert.Equal(WaterMarkPosition.LeftTop,mark.TextPosition);
			// The saved file keeps the source file name inside the output folder.
			using(Image saved=Image.FromFile(Path.Combine(output,"a.jpg")))
			{
				Rectangle ink=Ink(saved,Dark);
				Assert.True(!ink.IsEmpty&&ink.Right<200&&ink.Bottom<100,"LeftTop ink at "+ink);
			}

			// The parameterless overload takes its input and folder from ImageFileName and
			// SavePath.
			mark.ImageFileName=WhiteFile("b.png",ImageFormat.Png);
			mark.SavePath=output;
			mark.MarkAndSave().Dispose();
			using(Image saved=Image.FromFile(Path.Combine(output,"b.png")))
				Assert.False(Ink(saved,Dark).IsEmpty);
		}

		[Fact]
		public void MarkAndSave_SavesGifAsGifWithMark()
		{
			string source=WhiteFile("a.gif",ImageFormat.Gif);
			string output=Directory.CreateDirectory(Path.Combine(folder,"out")).FullName;
			new WaterMark{WaterMarkText="水印"}.MarkAndSave(source,output,WaterMarkPosition.RightBottom).Dispose();
			using(Image saved=Image.FromFile(Path.Combine(output,"a.gif")))
			{
				// RawFormat checks that the output is encoded as GIF as well as named .gif.
				Assert.Equal(ImageFormat.Gif,saved.RawFormat);
				Rectangle ink=Ink(saved,Dark);
				Assert.True(ink.Left>200&&ink.Top>100,"RightBottom ink at "+ink);
			}
		}

		[Fact]
		public void MarkAndSave_RefusesEmptyOrMissingFolder()
		{
			string source=WhiteFile("a.jpg",ImageFormat.Jpeg);
			WaterMark mark=new WaterMark{WaterMarkText="水印"};
			// An empty folder expects DirectoryNotFoundException, but a missing folder expects
			// FileNotFoundException.
			Assert.Throws<DirectoryNotFoundException>(()=>mark.MarkAndSave(source,"",WaterMarkPosition.LeftTop));
			Assert.Throws<FileNotFoundException>(()=>mark.MarkAndSave(source,Path.Combine(folder,"missing"),WaterMarkPosition.LeftTop));
		}

		[Fact]
		public void MarkAndSaveFiles_ReportsEachSavedFileAndSkipsFailingOne()
		{
			string output=Directory.CreateDirectory(Path.Combine(folder,"out")).FullName;
			// The middle entry does not exist, so progress must report only indexes 0 and 2, with
			// start and completed each raised once around them.
			string[] files={WhiteFile("a.png",ImageFormat.Png),Path.Combine(folder,"missing.png"),WhiteFile("c.png",ImageFormat.Png)};
			WaterMark mark=new WaterMark{WaterMarkText="水印",SavePath=output};
			List<string> events=new List<string>();
			mark.MarkStart+=t=>events.Add("start");
			mark.MarkProgressChanged+=i=>events.Add(i.ToString());
			mark.MarkCompleted+=t=>events.Add("completed");
			// This overload takes the output folder from SavePath, set in the initializer.
			mark.MarkAndSave(files);
			Assert.Equal(new[]{"start","0","2","completed"},events);
			Assert.True(File.Exists(Path.Combine(output,"a.png"))&&File.Exists(Path.Combine(output,"c.png")));
		}
	}
}
