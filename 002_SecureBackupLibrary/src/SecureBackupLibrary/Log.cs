/*
 * Holds one log entry (timestamp, severity level, detail kind and text) and turns the two enum
 * types into Italian display labels, singular or plural. The GetEnumList methods fill drop-down
 * lists whose selected index is later cast straight back to the enum, so the order of those lists
 * is part of the contract.
 */
using System;

namespace SecureBackupLibrary
{
	public class Log : ICloneable
	{
		public DateTime Date = DateTime.Now;
		public ELogLevel_Level Level = ELogLevel_Level.Normal;
		public ELogLevel_Detail Detail = ELogLevel_Detail.Summary;
		public string Description = "";

		/// <summary>
		/// Copies level, detail and description only; the copy's Date is the moment Clone runs, not
		/// the original timestamp.
		/// </summary>
		public object Clone()
		{
			Log l = new Log();
			l.Level = Level;
			l.Detail = Detail;
			l.Description = Description;
			return l;
		}

		public override string ToString()
		{
			// Produces text such as "[14:05:09 - Avviso] text"; only the time of day is shown, not
			// the date.
			return "[" +Date.ToString("HH:mm:ss")  +" - "+ ToString(Level) + "] " + Description;
		}

		public static string ToString(ELogLevel_Level level)
		{
			return ToString(level, false);
		}
		public static string ToString(ELogLevel_Level level, bool plural)
		{
			switch (level)
			{
				case ELogLevel_Level.Normal: return (plural)? "Normali" : "Normale";
				case ELogLevel_Level.Warning: return (plural)? "Avvisi" : "Avviso";
				case ELogLevel_Level.Critical: return (plural)? "Critici" : "Critico";
				// Any value other than the three handled ones throws instead of returning a label.
				default: throw new Exception(level + " non gestito");
			}
		}

		public static string ToString(ELogLevel_Detail detail)
		{
			return ToString(detail, false);
		}
		public static string ToString(ELogLevel_Detail detail, bool plural)
		{
			switch (detail)
			{
				case ELogLevel_Detail.Detail: return (plural)? "Dettagli" : "Dettaglio";
				case ELogLevel_Detail.Summary: return (plural)? "Sommari" : "Sommario";
				default: throw new Exception(detail + " non gestito");
			}
		}
		public static string[] GetEnumList_Level()
		{
			string[] ret = new string[3];
			ret[0] = ToString(ELogLevel_Level.Normal);
			ret[1] = ToString(ELogLevel_Level.Warning);
			ret[2] = ToString(ELogLevel_Level.Critical);
			return ret;
		}
		public static string[] GetEnumList_Detail()
		{
			string[] ret = new string[2];
			ret[0] = ToString(ELogLevel_Detail.Detail);
			ret[1] = ToString(ELogLevel_Detail.Summary);
			return ret;
		}
	}
}
