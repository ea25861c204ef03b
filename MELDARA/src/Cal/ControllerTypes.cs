using System;
using System.Collections.Generic;
using System.Text;

using MELDARA.Common;

namespace MELDARA.Cal {

  /// <summary>
  /// Returns the correct controller class instance usually from the calibration database Type and Model fields.
  /// Child Temp and Pressure Controllers
  /// The ESPController class for the ESP gauges
  /// </summary>
  public class ControllerTypes {

    /// <summary>
    /// Returns the controllers where enabled is true and location for runlocation passed
    /// This is used by the run site program.
    /// </summary>
    /// <param name="list"></param>
    /// <param name="runlocation"></param>
    public static void getAvailableControlList(List<Controller> list, string runlocation) {
      // Only enabled controllers at the location are returned, ordered by type so controllers of
      // one type come back together.
      StringBuilder where = new StringBuilder();
      where.AppendFormat("location='{0}' and enabled = 'Y' order by type", sqlText(runlocation));
      getListWhere(list, where.ToString());
    }

    /// <summary>
    /// Returns every controller at the location, enabled or not.
    /// </summary>
    public static void getControlList(List<Controller> list, string runlocation) {
      StringBuilder where = new StringBuilder();
      where.AppendFormat("location = '{0}'", sqlText(runlocation));
      getListWhere(list, where.ToString());
    }

    /// <summary>
    /// Builds a list of Controller instances from the calibration database based on controller type AND the specified location of the site.
    /// </summary>
    /// <param name="list"></param>
    /// <param name="type"></param>
    /// <param name="runlocation"></param>
    public static void getControlList(List<Controller> list, string type, string runlocation) {
      // Either filter may be null or empty. If both are, the where string stays empty and every
      // controller in the table is loaded.
      StringBuilder where = new StringBuilder();
      if (type != null && type.Length > 0) {
        where.AppendFormat("Type = '{0}'", sqlText(type));
      }
      if (runlocation != null && runlocation.Length > 0) {
        // AND is added only when the type filter already wrote something, so a location-only
        // filter stays a valid clause.
        if (where.Length>0) { where.Append(" AND "); }
        where.AppendFormat("location = '{0}'", sqlText(runlocation));
      }
      getListWhere(list, where.ToString());
    } 

    /// <summary>
    /// Do not call this method it is for internal usage only. It clears the passed list then builds into it based
    /// on the where clause passed. All getXXList methods on this class call this method with the where string
    /// full form is supplied.
    /// </summary>
    /// <param name="list"></param>
    /// <param name="where"></param>
    public static void getListWhere(List<Controller> list,string where) {
      // Column order here fixes the ordinal indexes read below. Adding or moving a column means
      // renumbering every GetXxx call.
      StringBuilder select = new StringBuilder();
      select.Append(
        "Select ControllerID,Location,Type,Model,SerialNumber,comm,config,enabled,readOnly,Name,MachineName,"+
        "MinSetPoint,MaxSetPoint,MinTolerance,MaxTolerance,MaxRiseTime,MaxFallTime, "+
        "MinFailPointPercent,MaxFailPointPercent,AmbientPressOffset,AddressOfReading,AddressOfSetPoint,IsModbus,ModbusAddress,Multiplier "+
        "from Controllers");
      if (where != null && where.Length > 0) {
        select.AppendFormat(" where {0}", where);
      }
      DCDataSet dcd = DataConnections.getConnection("CalData").openCursor(select.ToString());
      // The list is cleared only after the cursor opens. Callers that reuse one list across
      // several queries get only the last query's rows.
      list.Clear();
      while (dcd.Read()) {
        string model = dcd.GetString(3);
        string controlType = dcd.GetString(2);
        // The factory picks the subclass from model and type. Rows it returns null for, such as an
        // unmatched model, are silently skipped.
        Controller ctrl = getController(model, controlType);

        if (ctrl != null) {
          ctrl.controllerID = dcd.GetInt32(0);
          ctrl.location = dcd.GetString(1);
          ctrl.type = dcd.GetString(2);
          ctrl.model = dcd.GetString(3);
          ctrl.serialNumber = dcd.GetString(4);
          ctrl.defaultComm = dcd.GetString(5);
          ctrl.config = dcd.GetString(6);
          ctrl.enabled = dcd.GetBooleanChar(7);
          ctrl.readOnly = dcd.GetBooleanChar(8);
          ctrl.name = dcd.GetString(9);
          // parseConfig runs right after config and name are set and before the setup columns
          // below are assigned, so it cannot rely on those values.
          ctrl.parseConfig();
          ctrl.machineName = dcd.GetString(10);
          // begin the new stuff for controller setup
          ctrl.MinSetPoint = dcd.GetDouble(11);
          ctrl.MaxSetPoint = dcd.GetDouble(12);
          ctrl.minTolerance = dcd.GetDouble(13);
          ctrl.maxTolerance = dcd.GetDouble(14);
          ctrl.MaxRiseTime = dcd.GetDouble(15);
          ctrl.MaxFallTime = dcd.GetDouble(16);
          ctrl.minFailPointPercent = dcd.GetDouble(17);
          ctrl.maxFailPointPercent = dcd.GetDouble(18);
          ctrl.ambientPressOffset = dcd.GetDouble(19);
          ctrl.addressofReading = dcd.GetInt32(20);
          ctrl.addressofSetPoint = dcd.GetInt32(21);
          ctrl.isModbus = dcd.GetBooleanChar(22);
          ctrl.modbusAddress = dcd.GetInt32(23);
          ctrl.multiplier = dcd.GetDouble(24);

          list.Add(ctrl);

          // Any controller whose name contains BATH, in any case, is treated as a temperature
          // controller whatever type the factory gave it.
          if (ctrl.name.ToUpper().Contains("BATH")) {
            ctrl.tempControllerFlag = true;
          }
          ctrl.nistInfo = ControllerNIST.getByControllerById(ctrl.controllerID);
        }
      }
      dcd.Close();
    }

    public static Controller getFromName(string combinedName) {
      return getFromName(combinedName,"","");
    }

    public static Controller getFromName(string combinedName, string type) {
      return getFromName(combinedName, type, "");
    }

    /// <summary>
    /// Three lookups are tried in order and the first that yields exactly one row wins. Zero or
    /// several matches fall through to the next, and null is returned after the last.
    /// </summary>
    public static Controller getFromName(string combinedName, string type, string runLocation) {
      string model, serial;
      List<Controller> reslt = new List<Controller>();
      StringBuilder where = new StringBuilder();
      where.AppendFormat("Name = '{0}'",sqlText(combinedName));
      if (!string.IsNullOrEmpty(type)) {
        where.AppendFormat(" and type = '{0}'",sqlText(type));
      }
      if (!string.IsNullOrEmpty(runLocation)) {
        where.AppendFormat(" and location = '{0}'", sqlText(runLocation));
      }
      getListWhere(reslt, where.ToString());
      if (reslt.Count == 1) { return reslt[0]; }

      MELDARA.Common.Parser aParser = new MELDARA.Common.Parser();
      // The combined name is split on dashes as model-serial. For example, "PPCH-1234-B" gives
      // model "PPCH" and serial "1234-B".
      aParser.splitLine(combinedName, "-", true, false);
      model = aParser[0];
      serial = aParser[1];
      // Any third dash part is folded back into the serial, so serials that contain a dash still
      // match.
      if (aParser.getWordArray().Length > 2) {
        serial = string.Format("{0}-{1}", serial, aParser[2]);
      }

      where.Clear();
      where.AppendFormat("model = '{0}' and SerialNumber='{1}'", sqlText(model), sqlText(serial));
      if (runLocation != null && runLocation.Length > 0) {
        where.AppendFormat(" and location = '{0}'", sqlText(runLocation));
      }
      if (!string.IsNullOrEmpty(type)) {
        where.AppendFormat(" and type = '{0}'", sqlText(type));
      }
      // reslt is reused. getListWhere clears it before filling, so the count reflects only this
      // query.
      getListWhere(reslt, where.ToString());
      if (reslt.Count == 1) { return reslt[0]; }

      // try the old value
      model = aParser[0];
      // This indexes a third part even when the name had only two, and the result goes into the
      // serial as given.
      serial = aParser[1] + "-" + aParser[2];
      where.Clear();
      where.AppendFormat("model = '{0}' and SerialNumber='{1}'", sqlText(model), sqlText(serial));
      if (runLocation != null && runLocation.Length>0) {
        where.AppendFormat(" and location = '{0}'", sqlText(runLocation));
      }
      if (!string.IsNullOrEmpty(type)) {
        where.AppendFormat(" and type = '{0}'", sqlText(type));
      }
      getListWhere(reslt, where.ToString());
      if (reslt.Count == 1) { return reslt[0]; }

      return null;
    }

    /// <summary>
    /// Extracts the type, model from a list of key values and then creates a controller of the proper type
    /// businesses logic is model class based on type for specific model.
    /// </summary>
    /// <param name="value">CSVKeyValue list strings</param>
    /// <returns></returns>
    public static Controller getController(string value) {
      MELDARA.Common.Parser aParser = new MELDARA.Common.Parser();
      // Input is a comma-separated key=value record. Element 1 is read as the type and element 2
      // as the model.
      aParser.splitLine(value, ",", false, true);
      if (aParser[0].Contains("=")) {
        // When fields carry keys, the text up to the first '=' is dropped before the record is
        // passed on for parsing.
        value = value.Substring(value.IndexOf('=') + 1);
      }
      string type = aParser[1];
      return getController(aParser[2], type, value);
    }

    /// <summary>
    /// Creates a controller based today on type and model contains ESP, Temp, or Press specific logic
    /// based on type and model.
    /// </summary>
    /// <param name="model">Model of the controller, Must contain certain strings to match
    /// skips relays and hi-pots</param>
    /// <param name="type">Controllers type if Relay or Hi-Pot controller skips</param>
    /// <returns></returns>
    public static Controller getController(string model, string type) { 
      return getController(model, type,"");
    }

    public static Controller getController(string model, string type, string record) {
      Controller ctrl = null;

      // Relay and Hi-Pot types get a plain Controller, but a model match below still replaces it
      // with a specific class.
      if (type.ToUpper().Contains("RELAY")) {
        ctrl = new Controller();
      }
      if (type.ToUpper().Contains("HI-POT")) {
        ctrl = new Controller();
      }
      // Branch order matters. Models are tested ESP, QTD, Fluke, pressure, Agilent, HP, then type
      // Temp. A model that contains several keys gets the first match.
      if (model.Contains("ESP")) {
        ctrl = new ESPController();
      } else if (model.Contains("QTD")) {
        ctrl = new QTDController();
        if (type.ToLower().Contains("temp")) {
          ctrl.tempControllerFlag = true;
        }
      } else if (model.ToUpper().Contains("FLUKE")) {
        // Among Fluke models, only 287 and 289 are meters. Every other Fluke becomes a temperature
        // controller.
        if (model.Contains("287") || model.Contains("289")) {
          ctrl = new FlukeMeter();
        } else {
          ctrl = new TempController();
        }
      } else if (model.Contains("PPCH") || type.ToUpper().Contains("PRESS") || model.Contains("DH B")
        || model.Contains("DWT")) {
        PressController pCtrl = new PressController();
        pCtrl.model = model;
        pCtrl.type = type;
        // setCommands runs after model and type are set because the command set depends on them.
        // Both are set again below for every controller.
        pCtrl.setCommands();
        ctrl = pCtrl;
      } else if (model.Contains("Agilent")) {
        if (model.Contains("Power") || model.Contains("Supply")) {
          ctrl = new AgilentPower();
        } else if (model.Contains("Meter")) {
          ctrl = new AgilentMeter();
        } else if (model.Contains("Counter")) {
          ctrl = new AgilentCounter();
        } else if (model.Contains("Switch")) {
          ctrl = new AgilentSwitch();
        } else if (model.ToUpper().Contains("USB")) {
          ctrl = new Agilent();
          ctrl.tempControllerFlag = true;
        } else {
          Agilent hpCtrl = new Agilent();
          if (type.ToLower().Contains("temp")) { hpCtrl.tempControllerFlag = true; }
          ctrl = hpCtrl;
        }
      } else if (model.Contains("HP") || model.Contains("34970A") || model.Contains("34972A")) {
        Agilent hpDMM = new Agilent();
        if (type.ToLower().Contains("temp")) { hpDMM.tempControllerFlag = true; }
        ctrl = hpDMM;
      } else if (type.Contains("Temp")) {
        TempController tCtrl = new TempController();
        tCtrl.model = model;
        tCtrl.type = type;
        tCtrl.setCommands();
        ctrl = tCtrl;
      }
      // When nothing matches, null is returned and the record is never parsed.
      if (ctrl != null) {
        ctrl.model = model;
        ctrl.type = type;
        // parseRecord receives an empty string when called from the two-argument overload.
        ctrl.parseRecord(record);
      }
      return ctrl;
    }

    /// <summary>
    /// Single quotes are doubled for SQL string literals. This is the only escaping applied to
    /// values placed between quotes in the where clauses.
    /// </summary>
    private static string sqlText(string value) {
      return value == null ? null : value.Replace("'", "''");
    }
  }
}
