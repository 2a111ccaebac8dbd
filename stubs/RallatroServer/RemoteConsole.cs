// Заглушка сервера Rallatro (служба опроса): удалённая консоль - сеанс связи сервера с устройством через порт опроса.
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rallatro.Common;

namespace Rallatro.Poll
{
	public class RemoteConsoleConnectParams
	{
		public PollConnection Connection { get; set; }
		public PollPort Port { get; set; }
		public PollManualStartMode StartMode { get; set; }
	}

	public class ConnectRemoteConsoleAsyncOperation : Rallatro.AsyncOperation
	{
		internal PollManualStartResult Result;
		public string ErrorMessage { get; internal set; }

		public PollManualStartResult EndConnect()
		{
			Done.WaitOne();
			return Result;
		}
	}

	public class CommandSettings
	{
		public CommandSettings(string name, int timeout, int size, byte flags) { }
	}

	public class DeviceDataEventArgs : EventArgs
	{
		public byte[] Response { get; set; }
	}

	public class RemoteConsole
	{
		const byte Error = 1, Warning = 2, Info = 4, Debug = 8;

		readonly RallatroServer server;
		readonly Rallatro.Core.Device device;
		Task queue = Task.FromResult(0);
		GsmController controller;
		PollPort heldPort;

		public RemoteConsole(RallatroServer server, Rallatro.Core.Device device)
		{
			this.server = server;
			this.device = device;
		}

		public bool IsConnected { get; private set; }
		public int TaskId { get; private set; }
		public int PollSessionId { get; private set; }
		public event EventHandler Disconnected;
		public event EventHandler<DeviceDataEventArgs> DeviceDataReceived;

		// Действия сеанса идут по очереди в рабочем потоке; завершение - в контекст вызвавшего
		T Run<T>(T op, AsyncOperationCallback callback, Action<SynchronizationContext> work) where T : Rallatro.AsyncOperation
		{
			SynchronizationContext context = SynchronizationContext.Current;
			lock (this)
				queue = queue.ContinueWith(t =>
				{
					try { work(context); }
					finally
					{
						op.Done.Set();
						if (callback != null) RallatroServer.Post(context, () => callback(op));
					}
				}, TaskScheduler.Default);
			return op;
		}

		void Notify(byte type, string message)
		{
			server.Notify(PollSessionId, type, message);
		}

		public ConnectRemoteConsoleAsyncOperation ConnectAsync(RemoteConsoleConnectParams p, AsyncOperationCallback callback, object state)
		{
			ConnectRemoteConsoleAsyncOperation op = new ConnectRemoteConsoleAsyncOperation();
			return Run(op, callback, c => op.Result = Connect(p, op));
		}

		PollManualStartResult Connect(RemoteConsoleConnectParams p, ConnectRemoteConsoleAsyncOperation op)
		{
			PollConnection c = p.Connection == null ? null : device.PollSettings.Connections.FirstOrDefault(x => x.Id == p.Connection.Id);
			if (c == null)
				return PollManualStartResult.ConnectionNotFound;
			PollPort port = p.Port != null ? server.PollPorts.FirstOrDefault(x => x.Id == p.Port.Id)
				: server.PollPorts.Where(x => x.IsActive && x.Links.Contains(c.CommLinkType)).OrderBy(x => x.IsBusy).FirstOrDefault();
			if (port == null || !port.IsActive)
				return PollManualStartResult.NoPortsFound;
			if (port.IsBusy && p.StartMode != PollManualStartMode.Ignore)
				return PollManualStartResult.PortBusy;

			PollSessionId = server.NextId();
			bool bySerial = c.CommLinkType == CommunicationLink.Server2 || c.CommLinkType == CommunicationLink.GPRS;
			Notify(Info, string.Format("Удалённая консоль: {0}, подключение «{1}» ({2}), порт опроса «{3}»", device.Title, c.Title, c.CommLinkType, port.Title));
			if (port.IsBusy)
				Notify(Warning, "Порт опроса занят другим опросом, сеанс начат без ожидания");
			Notify(Info, bySerial ? "Ожидание связи с GPRS-контроллером №" + c.ControllerSerialNumber
				: (c.CommLinkType == CommunicationLink.Ethernet ? "Подключение к " : "Набор номера ") + c.DialNumber);
			Thread.Sleep(server.Latency);
			controller = server.Controllers.FirstOrDefault(x => bySerial ? x.Serial == c.ControllerSerialNumber : x.Phone == c.DialNumber || x.Address == c.DialNumber);
			if (controller == null)
			{
				op.ErrorMessage = bySerial ? "Контроллер №" + c.ControllerSerialNumber + " не выходит на связь" : "Нет ответа от " + c.DialNumber;
				Notify(Error, op.ErrorMessage);
				return PollManualStartResult.Failure;
			}
			heldPort = port.IsBusy ? null : port;
			port.IsBusy = true;
			TaskId = server.NextId();
			IsConnected = true;
			Notify(Info, "Соединение установлено: " + controller.Model + " №" + controller.Serial);
			return PollManualStartResult.Success;
		}

		public Rallatro.AsyncOperation DisconnectAsync(AsyncOperationCallback callback, object state)
		{
			return Run(new Rallatro.AsyncOperation(), callback, context =>
			{
				if (!IsConnected)
					return;
				IsConnected = false;
				TaskId = 0;
				controller = null;
				if (heldPort != null)
					heldPort.IsBusy = false;
				heldPort = null;
				Notify(Info, "Соединение разорвано");
				EventHandler h = Disconnected;
				if (h != null) RallatroServer.Post(context, () => h(this, EventArgs.Empty));
			});
		}

		public void Disconnect()
		{
			DisconnectAsync(null, null).Done.WaitOne();
		}

		// Байты команды уходят контроллеру, его ответ (UTF-8) приходит через DeviceDataReceived
		public Rallatro.AsyncOperation SendCommandAsync(byte[] data, CommandSettings settings, AsyncOperationCallback callback, object state)
		{
			if (!IsConnected)
				throw new InvalidOperationException("Сеанс связи с устройством не установлен");
			return Run(new Rallatro.AsyncOperation(), callback, context =>
			{
				string command = Encoding.ASCII.GetString(data).TrimEnd('\x1B');
				Notify(Debug, "Передано: " + command);
				Thread.Sleep(server.Latency);
				byte[] reply = Encoding.UTF8.GetBytes(controller.Execute(command) + "\x1B");
				Notify(Debug, string.Format("Принято {0} байт", reply.Length));
				EventHandler<DeviceDataEventArgs> h = DeviceDataReceived;
				if (h != null && !server.Silent) RallatroServer.Post(context, () => h(this, new DeviceDataEventArgs { Response = reply }));
			});
		}
	}
}
