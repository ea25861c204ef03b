/*
 * Holds one event log record and stores it through the "WEBAPI" connection at route api/EventLogs.
 * Update sends a POST when EventID is 0 and a PUT otherwise. Each write reports success only when
 * the response text contains "Inserted", "Saved" or "Deleted".
 */
using System;
using System.Collections.Generic;

namespace MELDARA.Common {
	public class EventLog : WebApi {
		private static string apiRoute = "api/EventLogs";

		public int EventID { get; set; }
		public string LinkType { get; set; }
		public int LinkKey { get; set; }
		public String EventType { get; set; }
		public DateTime EventDate { get; set; }
		public int Seq { get; set; }
		public String Content { get; set; }
	
		/// <summary>
		/// Constructor using no additional arguments
		/// </summary>
		public EventLog() {
			clear();
		}

		/// <summary>
		/// EventID 0 marks a record not yet stored; LinkKey and Seq start at -1 and EventDate at
		/// 1900-01-01.
		/// </summary>
		public void clear() {
			EventID = 0;
			LinkType = "";
			EventType = "";
			LinkKey = -1;
			EventDate = new DateTime(1900,1,1);
			Seq = -1;
			Content = "";
		}

		public bool Update() {
			if ( EventID == 0 ) return Insert();
			else return updateRecord();
		}

		public static List<EventLog> getListWhere(string where) {
			var t = WebApis.getConnection("WEBAPI");
			// The where text is appended directly after "/Where/" as part of the route.
			var list = t.GetListAysnc<EventLog>(apiRoute + "/Where/" + where);
			return (List<EventLog>)list;
		}

		private bool Insert() {
			string http_response = WebApis.getConnection("WEBAPI").PostAsJsonAsync<EventLog>(apiRoute, this);
			if ( http_response.Contains("Inserted") ) return true;
			return false;
		}
		private bool updateRecord() {
			string http_response = WebApis.getConnection("WEBAPI").PutAsJsonAsync<EventLog>(apiRoute, this);
			if ( http_response.Contains("Saved") ) return true;
			return false;
		}
		public bool Delete() {
		string http_response = WebApis.getConnection("WEBAPI").DeleteAsync<EventLog>(apiRoute + "/", this.EventID );
			if ( http_response.Contains("Deleted") ) return true;
			return false;
		}
	}
}
