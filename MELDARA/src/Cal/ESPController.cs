/*
 * Reads pressure from an ESP gauge through an ESPGaugeIO built on the controller's comm port,
 * applies any correction and tracks whether the reading is inside the set point band. open builds
 * the gauge IO on first use and subscribes toolUpdate, which in audit mode copies each new
 * combined point into lastReading under readingLock. getReading first switches a finished gauge to
 * audit mode, then takes lastReading, parses it and updates the delta and reached-point state.
 * After gauge errors last more than 45 seconds it drops the gauge IO, so the next open rebuilds
 * it.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using MELDARA.Common;
using MELDARA.Gauge;

namespace MELDARA.Cal {
  /// <summary>
  /// Represents the communcation channel to the power supply for the ESP portition of the gauges.
  /// Owns an instance of the ESPGaugeIO class to communicate with VSPro. Should only be instatiated once
  /// per PC. Opens and closes the VSPro comm port inside the methods itself. Should not leave port open
  /// to viper.
  /// </summary>
  public class ESPController : Controller {
    DateTime dtLastReading = DateTime.MinValue;
    /// <summary>
    /// Set when audit mode is requested or when the first error is seen; MinValue means no timer is
    /// running.
    /// </summary>
    DateTime dtSetAudit = DateTime.MinValue;

    private ESPGaugeIO gaugeIO;
    private GaugePoint lastReading;
    
    /// <summary>
    /// When the set point is exactly this value, the band uses minTolerance on both sides.
    /// </summary>
    public const double ventPressureConst = 14.7;

    /// <summary>
    /// toolUpdate and getReading both lock on this string instance around lastReading.
    /// </summary>
    string readingLock =  "Unlocked";

    private void toolUpdate(object sender, EventArgs e) {
      if (gaugeIO.getReadingMode() == GaugeReadingMode.Audit) {
        lock (this.readingLock) {
          lastReading = gaugeIO.lastCombinedPoint;
        }
      }
    }

    public override void init() {
      base.init();
      lastReading = null;
      readOnly = true;
      readingUnits = "Psi";
      minTolerance = 20;
      maxTolerance = 20;
    }

    public override bool open() {
      bool result = true;

      // A null gaugeIO, as left by the 45 second error reset, leads to a full rebuild; points stay
      // in memory and are not saved to the database.
      if (this.gaugeIO == null || this.commPort == null) {
        clearError();
        result = base.open();

        gaugeIO = new ESPGaugeIO(GaugeStorageMode.SQLTable, this.commPort, false);
        gaugeIO.autoInsertPoints = false;
        gaugeIO.savingToDB = false;
        gaugeIO.listener += new EventHandler(toolUpdate);
        gaugeIO.readToolInfo();
        Thread.Sleep(1000);
      } else if (!commPort.isOpen()) {
        if (commPort != null) {
          commPort.open();
          result = true;
        }
        if (!commPort.isOpen()) {
          if (gaugeIO != null && gaugeIO.hasErrors()) {
            Logger.writeItem("ESPController.open.gaugeIOError", gaugeIO.getErrorMsg());
          }
          if (commPort != null) {
            Logger.writeItem("ESPController", this.commPort.getError());
          }else {
            Logger.writeItem("ESPController", "Comport is null");
          }
          result = false;
        }
      }
      return result;
    }

    public override void getReading() {
      // This call only switches to audit mode and returns; readings are taken on later calls.
      if (this.gaugeIO != null && 
        this.gaugeIO.hasShowData &&
        this.gaugeIO.getReadingMode() == GaugeReadingMode.Done) {
          Logger.defaultLog.write_item("ESPController", "Setting Audit Mode");
          this.gaugeIO.setAuditMode();
          dtSetAudit = DateTime.Now;
        return;
      }

      if (!open()) {
        this.lastError = "Error Opening Port";
        Logger.defaultLog.write_item("ESPController", this.lastError);
        return;
      }

      lock (readingLock) {
        // If the listener has not yet delivered a point, the tool's last combined point is used.
        if (this.lastReading == null && this.gaugeIO !=null) {
          ESPGauge tool = this.gaugeIO.getTool() as ESPGauge;
          if (tool != null && tool.hasPoints()) {
            lastReading = tool.getLastCombinedPoint();
            dtLastReading = lastReading.dt;
          }
        }
        if (this.lastReading != null) {
          double rawPress = lastReading.calcPr;
          // A calculated pressure of 0 falls back to the pressure frequency.
          if (rawPress == 0) {
            rawPress = lastReading.pressFreq;
          }
          this.dtLastReading = this.lastReading.dt;

          // rawValue keeps the uncorrected value only when corrections are in use.
          if (usingCorrections) {
            this.rawValue = rawPress;
            rawPress = correction.getCorrectedValue(rawPress);
          }
          readingStr = string.Format("{0}", rawPress.ToString());
        }
      }

      // On error the readings are zeroed. If more than 45 seconds have passed since dtSetAudit,
      // the gauge IO is discarded and the port is closed; otherwise the timer starts.
      if (gaugeIO.hasErrors()) {
        readingStr = "Error";
        this.deltaReadingFmt = "Error";
        reading = prevReading = deltaReading = 0;
        if (this.dtSetAudit != DateTime.MinValue) {
          TimeSpan ts = DateTime.Now.Subtract(this.dtSetAudit);
          if (ts.TotalSeconds > 45) {
            Logger.defaultLog.write_item("ESPController", gaugeIO.getErrorMsg());
            gaugeIO = null;
            this.commPort.close();
            this.dtSetAudit = DateTime.MinValue;
            return;
          }
        }else {
          this.dtSetAudit = DateTime.Now;
        }
        return;
      }
      prevReading = reading;
      // If parsing fails, reading keeps its old value, so deltaReading becomes 0.
      if (readingStr.Length > 0) {
        try {
          reading = Double.Parse(readingStr, System.Globalization.CultureInfo.InvariantCulture);
        } catch { }
      }
      deltaReading = reading - prevReading;
      dtReading = DateTime.Now;
      readingFmt = string.Format("{0:F2}{1}", reading, readingUnits);
      deltaReadingFmt = string.Format("{0:F2} {1}", deltaReading, readingUnits);
      if (!this.reachedPoint) {
        double top, bottom;
        if (setPoint == ventPressureConst) {
          bottom = setPoint - minTolerance;
          top = setPoint + minTolerance;
        } else {
          bottom = setPoint - minTolerance;
          top = setPoint + maxTolerance;
        }
        // With setPoint 100 and both tolerances 20, any reading from 80 to 120 counts as reached.
        if (reading >= bottom && reading <= top) {
          reachedPoint = true;
          dtReachedPoint = DateTime.Now;
          if (reading >= this.nextPoint - minTolerance && reading <= nextPoint + maxTolerance) {
            nextPointRequest = false;
          }
        }
      }
      cacheReading();
      close();
      clearError();
    }

    public override bool stillAtSetPoint() {
      double bottom = setPoint - minTolerance;
      double top = setPoint + maxTolerance;
      if (setPoint == ventPressureConst) {
        bottom = setPoint - minTolerance;
        top = setPoint + minTolerance;
      }
      // A set point that has never been stamped (dtSetPoint at MinValue) is always treated as
      // still held.
      if ((reading >= bottom && reading <= top) || dtSetPoint == DateTime.MinValue) { 
        return true;
      }
      return false;
    }

    public override bool atThisPoint(double value) {
      double bottom = value - minTolerance;
      double top = value + maxTolerance;
      // The vent value uses a fixed ±6 band: 14.7 accepts readings from 8.7 to 20.7.
      if (value == ventPressureConst) {
        bottom = value - 6.0;
        top = value + 6.0;
      }

      if (reading >= bottom && reading <= top) {
        return true;
      }
      return false;
    }
  }
}
