// Заглушка сервера Rallatro (служба опроса): объектная модель, которую сервер отдаёт клиенту.
using System;

namespace Rallatro.Common
{
	public enum PollManualStartMode { Normal, Ignore, Start }
	public enum PollManualStartResult { Success, ServerBusy, ConnectionNotFound, NoPortsFound, PortBusy, Failure }
}

namespace Rallatro.Interop
{
	public class PollConnectionParameters
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public override string ToString() { return Title; }
	}
}

namespace Rallatro.Core
{
	public enum SystemType { None, Ee, Gas, HeatConsumption, Water, HeatSupply, Comfort }
	public enum MeasurePointState { Disabled, DataInDatabaseActual, DataInDatabaseNotActual, DataIsNotInDatabase }
	public enum NodeType { Object, PoolInitiator }

	public class Node
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public NodeType NodeType { get; set; }
		public MeasurePoint[] MeasurePoints { get; set; }
		public override string ToString() { return Title; }
	}

	public class MeasurePoint
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public SystemType SystemType { get; set; }
		public MeasurePointState State { get; set; }
		public Device Device { get; set; }
		public override string ToString() { return Title; }
	}

	public class Device
	{
		public string Title { get; set; }
		public Rallatro.Poll.PollSettings PollSettings { get; set; }
	}
}

namespace Rallatro.Poll
{
	public enum CommunicationLink { Ethernet, Modem, Local, GSM, GPRS, Server, Server2 }

	public class PollSettings
	{
		public PollConnection[] Connections { get; set; }
	}

	public class PollConnection : Rallatro.Interop.PollConnectionParameters
	{
		public CommunicationLink CommLinkType { get; set; }
		public string DialNumber { get; set; }
		public string ControllerSerialNumber { get; set; }
	}

	public class PollPort
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public bool IsActive { get; set; }
		public bool IsBusy { get; set; }
		public CommunicationLink[] Links { get; set; }
		public override string ToString() { return Title; }
	}
}
