/*
 * Base for owner-drawn Object Explorer menu items: subclasses supply the text, an optional image
 * and the nodes the item applies to. OnMeasure and OnDraw size and paint the item through GDI,
 * using the system menu font and colours. Both go through MeasureMenuText, which selects the menu
 * font into the device context before measuring. OnDraw then fills the background, draws the text
 * in the normal or highlighted menu colour and places the image. ToolStripImage builds a 16x16
 * copy of ItemImage on first use and caches it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalriLio.SharedSSMS.ObjectExplorer;
using System.Runtime.InteropServices;

namespace ZalriLio.SharedSSMS.Menu
{
	public abstract class ExplorerMenuItemBase
	{
		private Bitmap m_ToolStripImage;
		private const int c_Transparent = 1;
		private const int c_ColorMenutext = 7;
		private const int c_ColorHighlighttext = 14;

		public abstract string ItemText { get; }
		public abstract bool AppliesTo(IObjectExplorerNode oeNode);
		/// <summary>
		/// These are the ANSI entry points, so each string is passed as ANSI text along with its
		/// character count.
		/// </summary>
		[DllImport("Gdi32.dll", EntryPoint = "TextOutA")]
		private static extern int TextOut(int hdc, int nXStart, int nYStart,
			string lpString, int cbString);
		[DllImport("Gdi32.dll")]
		private static extern int SetBkMode(int hdc, int iBkMode);
		[DllImport("Gdi32.dll")]
		private static extern int SetTextColor(int hdc, int crColor);
		[DllImport("User32.dll")]
		private static extern int GetSysColor(int nIndex);
		[DllImport("Gdi32.dll", EntryPoint = "GetTextExtentPoint32A")]
		private static extern int GetTextExtentPoint32(int hdc, string lpString,
			int cbString, out TextSize lpSize);
		[DllImport("Gdi32.dll")]
		private static extern int SelectObject(int hdc, int hgdiobj);
		[DllImport("Gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);
		[StructLayout(LayoutKind.Sequential)]
		private struct TextSize
		{
			public int cx;
			public int cy;
		}

		public virtual Image ItemImage
		{
			get { return null; }
		}

		public virtual Image ToolStripImage
		{
			get
			{
				// Construct new image from the existing menu item image.
				if (m_ToolStripImage == null &&
					ItemImage != null)
				{
					// The image is centred on a 16x16 canvas: a 12x12 ItemImage gives offsets
					// (16-12)/2 = 2. A source larger than 16 gets negative offsets and is cropped.
					m_ToolStripImage = new Bitmap(16, 16);
					using (Graphics newGraphics =
						Graphics.FromImage(m_ToolStripImage))
					{
						// Determine where to put the image.
						int xPos = (16 - ItemImage.Width) / 2;
						int yPos = (16 - ItemImage.Height) / 2;
						// Draw the image.
						newGraphics.DrawImage(ItemImage,
							xPos, yPos, ItemImage.Width, ItemImage.Height);
					}
				}
				return m_ToolStripImage;
			}
		}

		/// <summary>
		/// Selects the menu font into the Graphics' device context, measures the text with it, then
		/// restores the previous font.
		/// </summary>
		private static Size MeasureMenuText(string text,
			Graphics graphics)
		{
			IntPtr hdc = graphics.GetHdc();
			IntPtr font = SystemInformation.MenuFont.ToHfont();
			TextSize lpSize;
			try
			{
				// hdc.ToInt32 overflows in a 64-bit process because the handles are truncated to
				// int. The menu font's HFONT is deselected after use and freed below.
				int oldFont = SelectObject(hdc.ToInt32(), font.ToInt32());
				GetTextExtentPoint32(hdc.ToInt32(), text,
					text.Length, out lpSize);
				// The old font is put back before ReleaseHdc so the Graphics object gets its
				// device context back as it was.
				SelectObject(hdc.ToInt32(), oldFont);
				return new Size(lpSize.cx, lpSize.cy);
			}
			finally
			{
				graphics.ReleaseHdc();
				// ToHfont creates a new GDI font handle on each call, so it is deleted here
				// whether or not measuring succeeded.
				DeleteObject(font);
			}
		}

		private static void DrawMenuText(string text,
			PointF location, Graphics graphics, bool highlighted)
		{
			IntPtr hdc = graphics.GetHdc();
			IntPtr font = SystemInformation.MenuFont.ToHfont();
			try
			{
				int hex = GetSysColor(highlighted ? c_ColorHighlighttext : c_ColorMenutext);
				int oldFont = SelectObject(hdc.ToInt32(), font.ToInt32());
				// A transparent background keeps the brush filled in OnDraw visible behind the
				// text.
				SetBkMode(hdc.ToInt32(), c_Transparent);
				SetTextColor(hdc.ToInt32(), hex);

				TextOut(hdc.ToInt32(), (int)location.X, (int)location.Y,
					text, text.Length);
				SelectObject(hdc.ToInt32(), oldFont);
			}
			finally
			{
				graphics.ReleaseHdc();
				DeleteObject(font);
			}
		}

		public virtual void OnMeasure(object sender, MeasureItemEventArgs e)
		{
			// Height is one pixel under the system menu height, and width comes from the text
			// alone.
			e.ItemHeight = SystemInformation.MenuHeight - 1;
			using (Image image = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(image))
			{
				SizeF size = MeasureMenuText(ItemText, g);
				e.ItemWidth = (int)size.Width;
			}
		}

		public virtual void OnDraw(object sender, DrawItemEventArgs e)
		{
			Brush menuBrush = SystemBrushes.Menu;
			// Selected items get the menu highlight brush under visual styles and the classic
			// highlight brush otherwise; the same flag picks the text colour below.
			if ((e.State & DrawItemState.Selected) != 0)
			{
				if (Application.RenderWithVisualStyles)
				{
					menuBrush = SystemBrushes.MenuHighlight;
				}
				else
				{
					menuBrush = SystemBrushes.Highlight;
				}

			}
			e.Graphics.FillRectangle(menuBrush, e.Bounds);
			e.DrawFocusRectangle();

			SizeF textSize = MeasureMenuText(ItemText, e.Graphics);
			// Text starts after the check-mark area plus 4 pixels: with Bounds.X 0 and a check
			// width of 15, it is drawn at x = 19.
			PointF location = new RectangleF(
				e.Bounds.X + SystemInformation.MenuCheckSize.Width + 4,
				e.Bounds.Y, textSize.Width, textSize.Height).Location;
			// Centres the text vertically: a 22-pixel row and 16-pixel text give an offset of 3.
			location.Y += (e.Bounds.Height - textSize.Height) / 2;
			DrawMenuText(
				ItemText, location, e.Graphics,
				(e.State & DrawItemState.Selected) != 0);

			if (ItemImage != null)
			{
				// The image is drawn after the text, at a fixed 1,5 offset in the check-mark area,
				// and is not scaled.
				e.Graphics.DrawImage(ItemImage, e.Bounds.Location.X + 1,
					e.Bounds.Location.Y + 5);
			}
		}
	}
}
