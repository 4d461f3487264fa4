/*
 * A borderless start screen for the installer that lets the user pick attended or unattended mode
 * and current-user or all-users scope, and keeps those choices in the shared Program.cWork. Load
 * copies the cWork flags onto two pairs of radio-style buttons. Each click handler, wired to both
 * a button and its label, checks one button of its pair and writes the flag back. The Next button
 * picks the next CurrentState from the two flags and closes the form. Cancel and the close button
 * set Exit instead.
 */
using AdvancedControl;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RallaVex
{
	public partial class FormMainScreen : Form
	{
		/// <summary>
		/// Holds the negated press position, so adding it to the screen cursor gives the new
		/// Location: a press at (100,20) with the cursor at (600,300) moves the form to (500,280).
		/// </summary>
		private Point dragPoint;
		private Rectangle dragRect = new Rectangle(0, 0, 0, 0);
		private bool dragYes = false;

		public FormMainScreen()
		{
			InitializeComponent();
		}

		private void FormMain_Load(object sender, EventArgs e)
		{
			// Only a press inside this 390×50 strip starts a drag, because the form has no title
			// bar to drag by.
			this.dragRect = new Rectangle(12, 12, 390, 50);
			this.Text = "Установка " + Const.ProductName;
			this.label_caption.Text = Program.AppTitle;
			ClassWin32.BringToFront(this.Handle);
			this.label3.Text = Const.ProductName;
			if (Program.cWork.IsAttended)
			{
				this.but_attended.Checked = true;
				this.but_unattended.Checked = false;
			}
			else
			{
				this.but_attended.Checked = false;
				this.but_unattended.Checked = true;
			}
			if (Program.cWork.IsCurrentUser)
			{
				this.but_currentuser.Checked = true;
				this.but_allusers.Checked = false;
			}
			else
			{
				this.but_currentuser.Checked = false;
				this.but_allusers.Checked = true;
			}

			timer_initialize.Start();
		}

		private void FormMain_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (this.dragRect.Contains(e.Location))
				{
					this.dragPoint = new Point(-e.X, -e.Y);
					this.dragYes = true;
				}
			}
		}

		private void FormMain_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// Moves only while a drag started inside dragRect, so a left-drag elsewhere leaves
				// the form still.
				if (this.dragYes)
				{
					Point point = Control.MousePosition;
					point.Offset(this.dragPoint.X, this.dragPoint.Y);
					this.Location = point;
				}
			}
		}

		private void FormMain_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.dragYes)
			{
				this.dragYes = false;
			}
		}

		private void but_close_Click(object sender, EventArgs e)
		{
			Program.cWork.CurrentState = ClassWork.StateEnum.Exit;

			this.Close();
		}

		private void timer_initialize_Tick(object sender, EventArgs e)
		{

			timer_initialize.Stop();
		}

		private void button1_Click(object sender, EventArgs e)
		{
			Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
			Close();
		}

		private void FormMainScreen_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Any close not reported as UserClosing forces Exit, so a state chosen by a button
			// only survives a UserClosing close.
			if(e.CloseReason != CloseReason.UserClosing) Program.cWork.CurrentState = ClassWork.StateEnum.Exit;
		}

		private void button2_Click(object sender, EventArgs e)
		{
			// Elevation is checked only for the all-users scope; No keeps the form open, Yes goes
			// on without elevation.
			if(!Program.cWork.IsCurrentUser)
				if (!UacHelper.IsProcessElevated)
				{
					DialogResult dr = MessageBox.Show(
						"Для установки в данном режиме необходимо запустить программу с повышенными правами." + Environment.NewLine +
						"При запуске выберите пункт \"Запуск от имени администратора\"." + Environment.NewLine +
						"Вы хотите продолжить установку?", "DalroNo", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

					if (dr == DialogResult.No)
						return;
				}

			// Current user, or all users with attended mode, leads to ConfirmLicense; all users
			// with unattended mode leads to EditSetting.
			if (Program.cWork.IsCurrentUser) Program.cWork.CurrentState = ClassWork.StateEnum.ConfirmLicense;
			else
			{
				if (Program.cWork.IsAttended)
				{
					Program.cWork.CurrentState = ClassWork.StateEnum.ConfirmLicense;
				}
				else
				{
					// Settings are created only once; a registry error ends the process with exit
					// code 0.
					if (Program.cSetting == null)
					{
						Program.cSetting = new ClassSetting();
						Program.cSetting.Initialize();
						if (Program.cSetting.IsError)
						{
							MessageBox.Show("Ошибка доступа к реестру", "DalroNo", MessageBoxButtons.OK, MessageBoxIcon.Error);
							SimpleLogger.Logger.Log("Ошибка доступа к реестру");
							Environment.Exit(0);
						}
						ProgramProxy.Setting.Initialize();
					}
					Program.cWork.CurrentState = ClassWork.StateEnum.EditSetting;
				}
			}
			// The choices are stored only after a state is chosen, so declining the elevation
			// prompt skips this.
			Program.cWork.SetLastIsAttended(Program.cWork.IsAttended);
			Program.cWork.SetLastIsCurrentUser(Program.cWork.IsCurrentUser);
			Close();
		}

		private void but_attended_Click(object sender, EventArgs e)
		{
			but_attended.Checked = true;
			but_unattended.Checked = false;
			Program.cWork.IsAttended = true;
		}

		private void but_unattended_Click(object sender, EventArgs e)
		{
			but_attended.Checked = false;
			but_unattended.Checked = true;
			Program.cWork.IsAttended = false;
		}

		private void but_currentuser_Click(object sender, EventArgs e)
		{
			but_currentuser.Checked = true;
			but_allusers.Checked = false;
			Program.cWork.IsCurrentUser = true;
		}

		private void but_allusers_Click(object sender, EventArgs e)
		{
			but_currentuser.Checked = false;
			but_allusers.Checked = true;
			Program.cWork.IsCurrentUser = false;
		}
	}
}
