using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Renteria.Drawing
{
	/// <summary>
	/// Specifies the Size of the Icon (16x16 or 32x32)
	/// </summary>
	public enum IconSize:uint{Small,Large}

	/// <summary>
	/// 获取文件的图标
	/// </summary>
	public class IconHandler
	{
		/// <summary>
		/// 获取文件的图标
		/// </summary>
		/// <param name="Filename">待获得图标的文件名</param>
		/// <param name="size">获得大图标还是小图标</param>
		/// <returns></returns>
		public static IntPtr GetAssociatedIconHandle(string Filename,IconSize size)
		{
			SHFILEINFO FileInfo=new SHFILEINFO();
			// SHGFI_LARGEICON is 0, so the large case sends only SHGFI_ICON. The return value is
			// not used; the icon comes from the hIcon field that the call fills in.
			if (size==IconSize.Small)
				Win32.SHGetFileInfo(Filename,0,ref FileInfo,(uint)Marshal.SizeOf(FileInfo),Win32.SHGFI_ICON|Win32.SHGFI_SMALLICON);
			else
				Win32.SHGetFileInfo(Filename,0,ref FileInfo,(uint)Marshal.SizeOf(FileInfo),Win32.SHGFI_ICON|Win32.SHGFI_LARGEICON);
			return FileInfo.hIcon;
		}
		/// <summary>
		/// 获取文件的图标
		/// </summary>
		/// <param name="Filename">待获得图标的文件名</param>
		/// <param name="size">获得大图标还是小图标</param>
		/// <returns></returns>
		public static Icon GetAssociatedIcon(string Filename,IconSize size)
		{
			// An Icon built with FromHandle does not destroy the handle when it is disposed, so
			// the handle stays with the caller.
			return Icon.FromHandle(GetAssociatedIconHandle(Filename, size));
		}
	}

	
	/// <summary>
	/// 用于获得系统的图标等
	/// </summary>
	class Win32
	{
		/// <summary>
		/// These flag values must match the shell's SHGFI constants.
		/// </summary>
		public const uint SHGFI_ICON=0x100;
		public const uint SHGFI_LARGEICON=0x0 ;
		public const uint SHGFI_SMALLICON=0x1;

		[DllImport("shell32.dll",CharSet=CharSet.Unicode)]
		public static extern IntPtr SHGetFileInfo(
			[MarshalAs(UnmanagedType.LPWStr)]string pszPath,
			uint dwFileAttributes,
			ref SHFILEINFO psfi,
			uint cbSizeFileInfo,
			uint uFlags);		
	}

	/// <summary>
	/// 包含文件信息
	/// </summary>
	public struct SHFILEINFO
	{
		/// <summary>
		/// The field order and sizes must match the native SHFILEINFO layout, because the struct is
		/// passed by reference to SHGetFileInfo. The 260 and 80 are the fixed character lengths of
		/// the two string buffers.
		/// </summary>
		public IntPtr hIcon;
		public IntPtr iIcon;
		public uint dwAttributes;		
		[MarshalAs(UnmanagedType.ByValTStr,SizeConst=260)]
		public string szDisplayName;
		[MarshalAs(UnmanagedType.ByValTStr,SizeConst=80)]
		public string szTypeName;
	}

	
}
