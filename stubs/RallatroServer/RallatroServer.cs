// Заглушка сервера Rallatro (служба опроса): подключение клиента, объекты из файла данных, уведомления.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Rallatro.Core;
using Rallatro.Poll;

namespace Rallatro
{
	public delegate void NotificationHandler(PropertyBag notifyData, object userState);
	public delegate void AsyncOperationCallback(AsyncOperation asyncOp);

	public class PropertyBag
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public object this[string name]
		{
			get { object v; values.TryGetValue(name, out v); return v; }
			set { values[name] = value; }
		}
	}

	public class NotificationEntry
	{
		internal int Code, Type, Id;
		internal NotificationHandler Handler;
		internal object State;
		internal SynchronizationContext Context;
	}

	public class AsyncOperation
	{
		internal readonly ManualResetEvent Done = new ManualResetEvent(false);
	}

	public class RallatroServer
	{
		readonly List<NotificationEntry> entries = new List<NotificationEntry>();
		internal GsmController[] Controllers;
		int lastId;

		public bool IsConnected { get; private set; }
		// Время прохождения ответа по каналу GSM, мс; контроллеры молчат (ответы на команды не приходят)
		public int Latency { get; set; } = 700;
		public bool Silent { get; set; }
		public Node[] Nodes { get; private set; }
		public MeasurePoint[] MeasurePoints { get; private set; }
		public PollPort[] PollPorts { get; private set; }

		public void Connect()
		{
			Connect(Path.Combine(Path.GetDirectoryName(typeof(RallatroServer).Assembly.Location), "RallatroServerData.xml"));
		}

		// Загружает из файла данных порты опроса, узлы с точками учёта и контроллеры на линиях связи
		public void Connect(string dataFile)
		{
			XElement root = XDocument.Load(dataFile).Root;
			PollPorts = root.Elements("PollPort").Select(e => new PollPort
			{
				Id = (int) e.Attribute("Id"), Title = (string) e.Attribute("Title"),
				IsActive = (bool) e.Attribute("Active"), IsBusy = (bool) e.Attribute("Busy"),
				Links = ((string) e.Attribute("Links")).Split(' ').Select(s => Parse<CommunicationLink>(s)).ToArray()
			}).ToArray();
			Nodes = root.Elements("Node").Select(n => new Node
			{
				Id = (int) n.Attribute("Id"), Title = (string) n.Attribute("Title"), NodeType = Parse<NodeType>((string) n.Attribute("Type")),
				MeasurePoints = n.Elements("MeasurePoint").Select(m => new MeasurePoint
				{
					Id = (int) m.Attribute("Id"), Title = (string) m.Attribute("Title"),
					SystemType = Parse<SystemType>((string) m.Attribute("System")), State = Parse<MeasurePointState>((string) m.Attribute("State")),
					Device = new Device
					{
						Title = (string) m.Element("Device").Attribute("Title"),
						PollSettings = new PollSettings
						{
							Connections = m.Element("Device").Elements("Connection").Select(c => new PollConnection
							{
								Id = (int) c.Attribute("Id"), Title = (string) c.Attribute("Title"), CommLinkType = Parse<CommunicationLink>((string) c.Attribute("Link")),
								DialNumber = (string) c.Attribute("DialNumber"), ControllerSerialNumber = (string) c.Attribute("Serial")
							}).ToArray()
						}
					}
				}).ToArray()
			}).ToArray();
			MeasurePoints = Nodes.SelectMany(n => n.MeasurePoints).ToArray();
			Controllers = root.Elements("Controller").Select(e => new GsmController(e)).ToArray();
			IsConnected = true;
		}

		static T Parse<T>(string s)
		{
			return (T) Enum.Parse(typeof(T), s);
		}

		internal int NextId()
		{
			return Interlocked.Increment(ref lastId);
		}

		public NotificationEntry AddNotification(int code, int type, int id, bool b, NotificationHandler handler, object userState)
		{
			NotificationEntry entry = new NotificationEntry { Code = code, Type = type, Id = id, Handler = handler, State = userState, Context = SynchronizationContext.Current };
			lock (entries) entries.Add(entry);
			return entry;
		}

		public void RemoveNotification(NotificationEntry entry)
		{
			lock (entries) entries.Remove(entry);
		}

		public void RemoveNotification(NotificationHandler handler)
		{
			lock (entries) entries.RemoveAll(e => e.Handler == handler);
		}

		// Сообщение о ходе сеанса опроса (20298/6) всем подписчикам этого сеанса и подписчикам с id -1
		internal void Notify(int sessionId, byte type, string message)
		{
			PropertyBag bag = new PropertyBag();
			bag["PollSessionId"] = sessionId;
			bag["DateTime"] = DateTime.Now;
			bag["Type"] = type;
			bag["Message"] = message;
			NotificationEntry[] list;
			lock (entries) list = entries.Where(e => e.Code == 20298 && e.Type == 6 && (e.Id == -1 || e.Id == sessionId)).ToArray();
			foreach (NotificationEntry e in list)
				Post(e.Context, () => e.Handler(bag, e.State));
		}

		// В контекст синхронизации вызывающего, а без него - здесь же, в рабочем потоке
		internal static void Post(SynchronizationContext context, Action action)
		{
			if (context != null)
				context.Post(s => action(), null);
			else
				action();
		}
	}
}
