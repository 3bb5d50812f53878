/*
 * Checks associated-icon lookup: a fresh temp file gives a 16x16 small and a 32x32 large icon, and
 * the temp file is deleted even when an assertion fails.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace Renteria.Drawing.Tests
{
	public class IconHandlerTests
	{
		[Fact]
		public void GetAssociatedIcon_GivesSmallAndLargeIcon()
		{
			string file=Path.GetTempFileName();
			try
			{
				Assert.Equal(new Size(16,16),IconHandler.GetAssociatedIcon(file,IconSize.Small).Size);
				Assert.Equal(new Size(32,32),IconHandler.GetAssociatedIcon(file,IconSize.Large).Size);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void GetAssociatedIconHandle_IsZeroForMissingFile()
		{
			// The GUID-named path is expected not to exist, so the handle lookup must return zero.
			Assert.Equal(IntPtr.Zero,IconHandler.GetAssociatedIconHandle(Path.Combine(Path.GetTempPath(),Guid.NewGuid()+".png"),IconSize.Large));
		}
	}
}
