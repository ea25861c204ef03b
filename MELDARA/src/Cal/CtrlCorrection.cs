/*
 * Holds one polynomial correction for a controller: six coefficients, an equation order and a list
 * of detail points, stored as a CtrlCorrection header row with CtrlCorrectionDtl child rows.
 * getListWhere loads headers and then each header's details. insert and update write the header
 * first and rewrite the details only if that succeeds. getEffective picks the newest correction on
 * or before a date, and getCorrectedValue applies its coefficients to a raw reading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using MELDARA.Common;

namespace MELDARA.Cal {

  /// <summary>
  /// This class represents the base polynomial fit for Pressure and Temperature Controllers. For 
  /// Temp Controllers Will also be used for heat flux Temp Corrections. Pressure controllers will
  /// also be used for Gauge to Gauge comparison if isBaseGauge flag is true.
  /// </summary>
  public class CtrlCorrection {
    /// <summary>
    /// Connection name used by the instance queries and getListWhere; getEffective names "CalData"
    /// itself.
    /// </summary>
    static string dbName = "CalData";
    public int ctrlCorrectionID;
    public DateTime effectiveDate;
    public int controllerID;
    public string comments;
    public string fitType;
    public int eqnOrder;
    /// <summary>
    /// Fixed at six entries by the constructor; index 0 to 5 map to columns c1 to c6.
    /// </summary>
    public double[] coeffs;
    public List<CtrlCorrectionDtl> details;

    public bool isBaseGauge;

    public CtrlCorrection() {
      coeffs = new double[6];
      details = new List<CtrlCorrectionDtl>();
      // clear resets the scalar fields and coefficients but leaves the details list as it is.
      clear();
    }

    public void clear() {
      ctrlCorrectionID = 0;
      effectiveDate = DateTime.MinValue;
      controllerID = 0;
      fitType = "";
      eqnOrder = 0;
      for (int i = 0; i < 6; i++) {
        coeffs[i] = 0;
      }
      comments = "";
      isBaseGauge = false;
    }

    public double getMinX() {
      double val = Double.MaxValue;
      foreach (CtrlCorrectionDtl dtl in details) {
        if (dtl.x < val) { val = dtl.x; }
      }
      // An empty details list yields 0 instead of the sentinel; details with x of 3, 1 and 5 yield
      // 1.
      if (val == Double.MaxValue) { val = 0; }
      return val;
    }

    public double getMaxX() {
      double val = Double.MinValue;
      foreach (CtrlCorrectionDtl dtl in details) {
        if (dtl.x > val) { val = dtl.x; }
      }
      // Same fallback as getMinX: no details gives 0 rather than Double.MinValue.
      if (val == Double.MinValue) { val = 0; }
      return val;
    }

    public bool insert() {
      DataConnection conn = DataConnections.getConnection(dbName);
      StringBuilder sql = new StringBuilder();
      sql.Append("Insert into CtrlCorrection ");
      sql.Append("([effectiveDate],[ControllerID],[FitType],[eqnOrder],[c1],[c2],[c3],[c4],[c5],[c6],[comments],[isBaseGauge]) ");
      sql.Append("values ( ");
      // effectiveDate is formatted with the current culture and the doubles with the invariant
      // culture. The bool is written as the Y or N flag that getListWhere reads.
      sql.AppendFormat(CultureInfo.InvariantCulture, "'{0}',{1},'{2}',{3},{4},{5},{6},{7},{8},{9},'{10}','{11}')",
        this.effectiveDate.ToString(), controllerID, sqlText(this.fitType), this.eqnOrder,
        coeffs[0], coeffs[1], coeffs[2], coeffs[3], coeffs[4], coeffs[5], sqlText(this.comments),
        isBaseGauge ? "Y" : "N");
      // insertIdentity fills ctrlCorrectionID by reference, and each detail is then stamped with
      // that new ID before its own insert.
      bool result = conn.insertIdentity(sql.ToString(), "ctrlCorrectionID",ref this.ctrlCorrectionID);
      if (result) {
        foreach (CtrlCorrectionDtl dtl in details) {
          dtl.ctrlCorrectionID = this.ctrlCorrectionID;
          dtl.insert();
        }
      }
      return result;
    }

    public bool update() {
      // An ID of zero or below means the header was never saved, so update becomes an insert.
      if (ctrlCorrectionID <= 0) { return insert(); }

      DataConnection conn = DataConnections.getConnection(dbName);
      StringBuilder sql = new StringBuilder();
      sql.Append("Update CtrlCorrection set ");
      sql.AppendFormat(CultureInfo.InvariantCulture, "[effectiveDate]='{0}',[ControllerID]={1},[FitType]='{2}',[eqnOrder]={3},[c1]={4},[c2]={5},[c3]={6},[c4]={7},[c5]={8},[c6]={9},[comments]='{10}',isBaseGauge='{11}'",
        effectiveDate.ToString(), controllerID, sqlText(fitType), eqnOrder, coeffs[0], coeffs[1], coeffs[2], coeffs[3], coeffs[4], coeffs[5],sqlText(comments),isBaseGauge ? "Y" : "N");
      sql.AppendFormat(" Where CtrlCorrectionID = {0}", ctrlCorrectionID);

      // Details are replaced, not merged: after the header update succeeds, every stored detail
      // row for this ID is deleted and the current list is inserted again.
      bool result = conn.execSQL(sql.ToString(), 30);
      if (result) {
        sql.Clear();
        sql.AppendFormat("Delete from CtrlCorrectionDtl where ctrlCorrectionID = {0}", this.ctrlCorrectionID);
        conn.execSQL(sql.ToString(), 30);

        foreach (CtrlCorrectionDtl dtl in details) {
          dtl.ctrlCorrectionID = this.ctrlCorrectionID;
          dtl.insert();
        }
      }
      return result;
    }

    public void getDetails() {
      details = CtrlCorrectionDtl.getListWhere(string.Format("CtrlCorrectionID={0}", this.ctrlCorrectionID));
    }

    public double getCorrectedValue(double rawValue) {
      // Passes the coefficients, the raw value and eqnOrder + 2 to solveEquation; for example,
      // eqnOrder 1 passes 3.
      return MELDARA.Common.MathHelper.solveEquation(this.coeffs, rawValue,this.eqnOrder + 2);
    }

    public static CtrlCorrection getEffective(int controllerID, DateTime date) {
      CtrlCorrection result;

      if (controllerID > 0) {
        DataConnection conn = DataConnections.getConnection("CalData");
        StringBuilder sql = new StringBuilder();
        // Rows are sorted ascending by date and limited to dates on or before the given one, so
        // the last row is the one in effect.
        List<CtrlCorrection> list = CtrlCorrection.getListWhere(
          string.Format("controllerID={0} and effectiveDate <= '{1}' order by effectiveDate",
        controllerID, DataConnection.GetDateString(date)));
        if (list.Count > 0) {
          return list[list.Count - 1];
        }
      }
      // With no controller or no match, a blank correction is returned, with zero coefficients and
      // ID 0, so a later update inserts it.
      result = new CtrlCorrection();
      result.controllerID = controllerID;
      return result;
    }

    public static List<CtrlCorrection> getListWhere(string where) {
      List<CtrlCorrection> list = new List<CtrlCorrection>();
      StringBuilder sql = new StringBuilder();

      sql.Append(" Select [CtrlCorrectionID],[effectiveDate],[ControllerID],[FitType],[eqnOrder],[c1],[c2],[c3],[c4],[c5],[c6],[comments],isBaseGauge");
      // The caller's condition is appended verbatim after "where".
      sql.AppendFormat(" from CtrlCorrection where {0}", where);
      DCDataSet cur = DataConnections.getConnection(dbName).openCursor(sql.ToString());

      while (cur.Read()) {
        CtrlCorrection data = new CtrlCorrection();
        data.ctrlCorrectionID = cur.GetInt32(0);
        data.effectiveDate = cur.GetDateTime(1);
        data.controllerID = cur.GetInt32(2);
        data.fitType = cur.GetStringTrimmed(3);
        data.eqnOrder = cur.GetInt32(4);
        data.coeffs[0] = cur.GetDouble(5);
        data.coeffs[1] = cur.GetDouble(6);
        data.coeffs[2] = cur.GetDouble(7);
        data.coeffs[3] = cur.GetDouble(8);
        data.coeffs[4] = cur.GetDouble(9);
        data.coeffs[5] = cur.GetDouble(10);
        data.comments = cur.GetStringTrimmed(11);
        data.isBaseGauge = cur.GetBooleanChar(12);
        // Each header row runs its own detail query.
        data.getDetails();
        list.Add(data);
      }
      cur.Close();

      return list;
    }

    private static string sqlText(string value) {
      return value == null ? null : value.Replace("'", "''");
    }
  }
}
