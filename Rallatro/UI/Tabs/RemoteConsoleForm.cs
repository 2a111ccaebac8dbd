/*
 * Runs a manual remote-console session with one device and shows its progress log. Initialize
 * creates the RemoteConsole and subscribes to its Disconnected event, and the start button then
 * subscribes to poll-log notifications with session id -1 before calling ConnectAsync.
 * ConnectCallback turns the start result into a form state and a message. On success,
 * OnPollStarted replaces that subscription with one keyed by the real PollSessionId. The field
 * notifyPollLogMessage holds the single live subscription: disconnection and closing release it,
 * and PollLogMessageEventHandler turns matching records into log lines.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Rallatro.Common;
using Rallatro.Core;
using Rallatro.Poll;
using Rallatro.UI.Utils;
using Rallatro.Utils;

namespace Rallatro.UI.Tabs
{
	public class RemoteConsoleForm: BasePollForm
	{
		/// <summary>
		/// Current poll-log subscription, or null when there is none; ConnectRemoteConsole and
		/// OnPollStarted set it, and RemovePollLogNotification clears it.
		/// </summary>
		NotificationEntry notifyPollLogMessage;
		private System.ComponentModel.IContainer components;


		// Удалённая консоль устройства
		public RemoteConsole RemoteConsole { get; private set; }

		/// <summary>
		/// The cast holds only if Initialize was given a RemoteConsoleFormParams.
		/// </summary>
		public RemoteConsoleFormParams Parameters
		{
			get { return (RemoteConsoleFormParams) base.Parameters; }
		}

		public RemoteConsoleForm()
		{
			InitializeComponent();
		}

		// Завершение сеанса связи с устройством при закрытии формы
		private void RemoteConsoleForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// A disconnect is requested only while the server link is up and the console holds a
			// positive TaskId.
			if (Server != null && RemoteConsole != null && Server.IsConnected && RemoteConsole.TaskId > 0)
			{
				RemoteConsole.DisconnectAsync(null, null);
			}

			// Отписаться от сообщений опроса: после закрытия обработчик отключения их уже не снимет
			RemovePollLogNotification();
		}

		// Отписаться от сообщений опроса
		private void RemovePollLogNotification()
		{
			// The null check lets both the Disconnected handler and FormClosed call this without
			// removing the same entry twice.
			if (notifyPollLogMessage != null)
			{
				Server.RemoveNotification(notifyPollLogMessage);
				notifyPollLogMessage = null;
			}
		}

		/// <summary>
		/// Must be called before any button is handled, because RemoteConsole stays null until this
		/// point and the stop handler dereferences it.
		/// </summary>
		public virtual void Initialize(RemoteConsoleFormParams param, RallatroServer server)
		{
			base.Initialize(param, server);
			RemoteConsole = new RemoteConsole(server, param.Device);
			RemoteConsole.Disconnected += new EventHandler(RemoteConsole_Disconnected);
		}

		// Связь с устройством разорвана
		void RemoteConsole_Disconnected(object sender, EventArgs e)
		{
			// Disconnected can arrive after the form has been disposed, and then there is nothing
			// left to update.
			if (IsDisposed)
			{
				return;
			}

			// Отписаться от сообщений опроса
			RemovePollLogNotification();

			SetFormState(BasePollForm.FormState.Ready);
		}

		// Произошло изменение выбранного подключения
		protected override void OnSelectedConnectionChanged(Rallatro.Interop.PollConnectionParameters connection)
		{
			base.OnSelectedConnectionChanged(connection);
			SetFormState(BasePollForm.FormState.Ready);
		}

		// Нажата кнопка начала опроса
		protected override void OnStartButtonClicked()
		{
			ConnectRemoteConsole(PollManualStartMode.Normal);
		}

		// Нажата кнопка останова опроса
		protected override void OnStopButtonClicked()
		{
			// The log subscription is not removed here; that happens when the console raises
			// Disconnected.
			RemoteConsole.DisconnectAsync(null, null);
		}

		// Соединиться с консолью
		private void ConnectRemoteConsole(PollManualStartMode mode)
		{
			// ждем сообщений с информацией о ходе опроса
			notifyPollLogMessage = Server.AddNotification(
				20298,
				6,
				-1,
				true,
				new NotificationHandler(PollLogMessageEventHandler),
				null);

			// The connection is read from the current parameters on every attempt, so a retry uses
			// the same selection.
			RemoteConsoleConnectParams connectParams = new RemoteConsoleConnectParams();
			connectParams.Connection = Parameters.SelectedConnection;

			// передаем информацию о порте опроса, если это не GSM
			if (Parameters.SelectedConnection.CommLinkType != CommunicationLink.GSM)
				connectParams.Port = Parameters.PollPort;

			// The mode is Normal from the start button and Ignore when the user retries past a
			// busy port.
			connectParams.StartMode = mode;

			// The outcome arrives in ConnectCallback, which assumes the operation object is a
			// ConnectRemoteConsoleAsyncOperation.
			RemoteConsole.ConnectAsync(connectParams, ConnectCallback, null);
		}

		// Результат опроса
		private void ConnectCallback(AsyncOperation asyncOp)
		{
			// The callback can complete after the form is gone, and touching a disposed form would
			// throw.
			if (IsDisposed)
			{
				return;
			}

			ConnectRemoteConsoleAsyncOperation op = (ConnectRemoteConsoleAsyncOperation) asyncOp;
			// завершаем асинхронную операцию
			PollManualStartResult result = op.EndConnect();

			if (result == PollManualStartResult.ConnectionNotFound)
			{
				// Each branch other than Success drops the progress subscription, and each except
				// PortBusy returns the form to Ready straight away.
				Server.RemoveNotification(new NotificationHandler(PollLogMessageEventHandler));
				SetFormState(BasePollForm.FormState.Ready);
				MessageBox.Show(this, "Выбранное подключение было удалено.\r\nЗакройте окно опроса и откройте его заново.", Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			else if (result == PollManualStartResult.NoPortsFound)
			{
				Server.RemoveNotification(new NotificationHandler(PollLogMessageEventHandler));
				SetFormState(BasePollForm.FormState.Ready);
				// The wording depends on whether the user picked a specific port or left the
				// choice to the poll service.
				if (Parameters.PollPort != null)
					MessageBox.Show(this, "Опрос невозможен, т.к. выбранный порт опроса не активирован службой опроса.\r\nПроверьте, что служба опроса запущена.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				else
					MessageBox.Show(this, "Опрос невозможен, т.к. отсутствуют активные порты опроса с подходящим подключением.\r\nПроверьте, что в системе создан порт опроса с требуемым подключением и он активирован службой опроса.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);

			}
			else if (result == PollManualStartResult.PortBusy)
			{
				Server.RemoveNotification(new NotificationHandler(PollLogMessageEventHandler));
				using (PollPortBusyForm f = new PollPortBusyForm())
				{
					DialogResult r = f.ShowDialog(this);
					if (r == DialogResult.Ignore)
					{
						// The retry subscribes again and starts a new ConnectAsync, so this
						// callback runs again with a new result.
						ConnectRemoteConsole(PollManualStartMode.Ignore);
					}
					else
					{
						// переводим форму в состояние без запущенного опроса
						SetFormState(BasePollForm.FormState.Ready);
					}
				}
			}
			else if (result == PollManualStartResult.Failure)
			{
				Server.RemoveNotification(new NotificationHandler(PollLogMessageEventHandler));
				SetFormState(BasePollForm.FormState.Ready);
				MessageBox.Show(this, "Не удалось начать опрос.\r\n" + op.ErrorMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else if (result == PollManualStartResult.Success)
			{
				// опрос успешно начат
				SetFormState(BasePollForm.FormState.PollStarted);
				// The form state is switched first, and then the temporary -1 subscription is
				// exchanged for one bound to the new session.
				OnPollStarted();
			}
			else
			{
				// Any result not handled above throws inside the callback instead of leaving the
				// form in an undefined state.
				throw new ArgumentException(string.Format("Неизвестный результат запуска опроса: {0}", result));
			}
		}

		// Опрос запущен
		protected void OnPollStarted()
		{
			// Removing the earlier entry first keeps at most one subscription stored in
			// notifyPollLogMessage.
			if (notifyPollLogMessage != null)
			{
				Server.RemoveNotification(notifyPollLogMessage);
			}

			notifyPollLogMessage = Server.AddNotification(
				20298,
				6,
				RemoteConsole.PollSessionId,
				true,
				new NotificationHandler(PollLogMessageEventHandler),
				null);
		}

		// Обработчик событий о новых сообщениях опроса.
		// Полученные сообщения надо выводить на экран.
		private void PollLogMessageEventHandler(PropertyBag notifyData, object userState)
		{
			if (IsDisposed)
			{
				return;
			}

			// Records are ignored until a session id above zero exists, and afterwards only
			// records for that id are shown.
			if (RemoteConsole.PollSessionId <= 0)
			{
				return;
			}
			// The notification must carry these keys with exactly these types, or the unboxing
			// casts throw.
			int id = (int) notifyData["PollSessionId"];
			if (id == RemoteConsole.PollSessionId)
			{
				DateTime dt = (DateTime) notifyData["DateTime"];
				byte type = (byte) notifyData["Type"];
				string paramMessage = (string) notifyData["Message"];
				// The raw byte is cast straight to Importance, so its values must match that enum.
				AddLogRecord((Importance) type, dt, paramMessage);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// RemoteConsoleForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ClientSize = new System.Drawing.Size(815, 508);
			this.Name = "RemoteConsoleForm";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RemoteConsoleForm_FormClosed);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

	}

	/// <summary>
	/// Parameters passed to Initialize; the selected connection and poll port come from the base
	/// class.
	/// </summary>
	public class RemoteConsoleFormParams: BasePollFormParameters
	{
		/// <summary>
		/// Device for which Initialize creates the RemoteConsole.
		/// </summary>
		public Device Device;
	} 
}
