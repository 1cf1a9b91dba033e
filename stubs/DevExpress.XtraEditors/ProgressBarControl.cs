// Stands in for the DevExpress progress bar control, which no package registry here serves. It holds
// only what Patch's Form1 uses, and paints the bar filled in proportion to EditValue.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	public class ProgressBarControl : Control
	{
		private readonly RepositoryItemProgressBar properties = new RepositoryItemProgressBar();
		private object editValue = 0;

		public RepositoryItemProgressBar Properties
		{
			get { return properties; }
		}

		public object EditValue
		{
			get { return editValue; }
			set
			{
				editValue = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int pos;
			int.TryParse(System.Convert.ToString(editValue), out pos);
			pos = System.Math.Max(properties.Minimum, System.Math.Min(properties.Maximum, pos));
			int width = (ClientSize.Width - 2) * (pos - properties.Minimum) / System.Math.Max(1, properties.Maximum - properties.Minimum);
			e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
			e.Graphics.FillRectangle(SystemBrushes.Highlight, 1, 1, width, ClientSize.Height - 2);
		}
	}
}

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItemProgressBar : ISupportInitialize
	{
		public int Minimum { get; set; } = 0;
		public int Maximum { get; set; } = 100;
		public int Step { get; set; } = 10;

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}
}
