// Заглушка GSM-контроллера RALLATRO на линии связи сервера: отвечает на команды консоли по своей таблице из файла данных.
using System.Linq;
using System.Xml.Linq;

namespace Rallatro.Poll
{
	class GsmController
	{
		readonly XElement table;
		internal readonly string Serial, Phone, Address, Model, Firmware, Imei, Password;
		// Порт, к которому относится команда DT (последний, заданный командой US)
		string port = "1";

		internal GsmController(XElement e)
		{
			table = e;
			Serial = (string) e.Attribute("Serial");
			Phone = (string) e.Attribute("Phone");
			Address = (string) e.Attribute("Address");
			Model = (string) e.Attribute("Model");
			Firmware = (string) e.Attribute("Firmware");
			Imei = (string) e.Attribute("Imei");
			Password = (string) e.Attribute("Password") ?? "1234";
		}

		XElement Find(string element, string key, string value)
		{
			return table.Elements(element).FirstOrDefault(x => (string) x.Attribute(key) == value);
		}

		// Команда без завершающего ESC -> ответ без ESC
		internal string Execute(string command)
		{
			if (command.StartsWith("!SET:"))
			{
				// Монитор включается в том режиме, что записан в таблице (параметр SMSG)
				string key = command.Split(':')[1];
				XElement p = Find("Param", "Name", key);
				return p == null ? "!ERR:" + key : "!ACT:" + key + ":" + (string) p.Attribute("Value");
			}
			if (command == "?3")
				return string.Format("{0} #{1} (C) RALLATRO version {2}\r\nIMEI: {3}\r\n", Model, Serial, Firmware, Imei);
			if (command == "?1" || command == "?2")
				return PortReport(command.Substring(1));
			if (command == "?6")
				return string.Concat(new[] { "БАЗОВЫЕ СТАНЦИИ GSM\r\n" }.Concat(table.Elements("Station").Select((b, i) => string.Format(
					"{0}: MCC {1} MNC {2} LAC {3} CID {4} {5} dBm\r\n", i + 1, b.Attribute("Mcc").Value, b.Attribute("Mnc").Value,
					b.Attribute("Lac").Value, b.Attribute("Cid").Value, b.Attribute("Level").Value)))) + "ОЦЕНКА";

			// "ПАРОЛЬ;USn@скорость", "ПАРОЛЬ;DT@x", "ПАРОЛЬ;ИМЯ=?", "ПАРОЛЬ;ИМЯ=значение"
			int semicolon = command.IndexOf(';');
			bool passwordOk = command.Substring(0, semicolon) == Password;
			string rest = command.Substring(semicolon + 1);
			int at = rest.IndexOf('@');
			if (at > 0)
			{
				if (!passwordOk)
					return "ОШ ПАРОЛЬ=?";
				string value = rest.Substring(at + 1);
				// Ответ кончается на "=": клиент ждёт его, чтобы прекратить чтение
				if (rest.StartsWith("US"))
				{
					port = rest.Substring(2, at - 2);
					Find("Port", "Number", port).SetAttributeValue("Speed", value);
					return "US" + port + ": " + value + "=";
				}
				Find("Port", "Number", port).SetAttributeValue("Dtr", value);
				return "DT: " + value + "=";
			}
			int eq = rest.IndexOf('=');
			string name = rest.Substring(0, eq), newValue = rest.Substring(eq + 1);
			XElement param = Find("Param", "Name", name);
			if (!passwordOk || param == null)
				return "ОШ " + name + "=?";
			if (newValue == "?")
				return "ЧТ " + name + "=" + (string) param.Attribute("Value");
			// Пустое значение передаётся как две кавычки
			param.SetAttributeValue("Value", newValue == "\"\"" ? "" : newValue);
			return "ЗП " + name + "=" + (string) param.Attribute("Value");
		}

		// Отчёт о настройках порта: строки "НАЗВАНИЕ: значение"
		string PortReport(string number)
		{
			XElement p = Find("Port", "Number", number);
			return string.Format("НАСТРОЙКИ ПОРТА #{0}\r\nПОРТ: COM{0}\r\nОТД. ПИТАНИЕ: {1}\r\nСКОРОСТЬ: {2}\r\nБИТ ДАННЫХ: {3}\r\nЧЕТНОСТЬ: ({4})\r\n" +
				"СТОП-БИТ: {5}\r\nУПР. ПОТОКОМ: {6}\r\nDTR: {7}\r\n", number,
				(string) p.Attribute("Power") == "1" ? "ВКЛ." : "ВЫКЛ.", (string) p.Attribute("Speed"), (string) p.Attribute("DataBits"),
				(string) p.Attribute("Parity"), (string) p.Attribute("StopBits"),
				(string) p.Attribute("Flow") == "1" ? "ИСП." : "НЕ ИСП.", (string) p.Attribute("Dtr") == "1" ? "ВКЛ." : "ОТКЛ.");
		}
	}
}
