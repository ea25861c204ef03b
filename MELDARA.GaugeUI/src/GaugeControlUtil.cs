/*
 * Builds dropdown choice lists for grid editors and WinForms combo boxes from lookup sources:
 * gauge types read from the database, calibration curve fits and pressure ranges, calibration step
 * kinds, controllers filtered by type and location, and available serial ports. Each call either
 * returns a new RepositoryItemComboBox or fills a caller-supplied ComboBox, and the class holds no
 * fields, so calls are independent.
 */
using System;
using System.Collections.Generic;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using MELDARA.Gauge;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Controls;
using MELDARA.Cal;
using MELDARA.Common;


namespace MELDARA.GaugeUI
{
	public class GaugeControlUtil
	{
		#region "Used in gauges"

		public RepositoryItemComboBox getProductBox()
		{
			RepositoryItemComboBox rep = new RepositoryItemComboBox();
            string[] types = GaugeTypes.getTypesFromDB(false);
			for (int i = 0; i < types.Length; i++)
			{
				rep.Items.Add(types[i]);
			}
			return rep;
		}
		#endregion

		public RepositoryItemComboBox getCurveFitBox()
		{
			RepositoryItemComboBox rep = new RepositoryItemComboBox();
			for (int i = 0; i < CalibrationData.coeffTypes.Length; i++)
			{
				rep.Items.Add(CalibrationData.coeffTypes[i]);
			}
			return rep;
		}

		public RepositoryItemComboBox getPressureRangeBox()
		{
			RepositoryItemComboBox rep = new RepositoryItemComboBox();
			for (int i = 0; i < CalibrationData.pressureRanges.Length; i++)
			{
				rep.Items.Add(CalibrationData.pressureRanges[i]);
			}
			return rep;
		}

		public RepositoryItemComboBox getTempControllers(string location)
		{
			// Fixed type keys select the controller category; these two wrappers differ only in
			// that string.
			return getControllers("Temperature", location);
		}

		public RepositoryItemComboBox getPressControllers(string location)
		{
			return getControllers("Pressure", location);
		}

		public RepositoryItemComboBox getControllers(string type, string location)
		{
			List<Controller> list = new List<Controller>();
			// The lookup fills the passed-in list rather than returning one, so the list must be
			// created first.
			ControllerTypes.getControlList(list, type, location);
			RepositoryItemComboBox rep = new RepositoryItemComboBox();
			for (int i = 0; i < list.Count; i++)
			{
				rep.Items.Add(list[i].getDisplayName());
			}
			return rep;
		}

		public void getControllers(ComboBox box, string type, string location)
		{
			List<Controller> list = new List<Controller>();
			ControllerTypes.getControlList(list, type, location);
			// Sorting by ControllerName makes the box list controllers alphabetically, unlike the
			// repository overload above, which keeps lookup order.
			list.Sort(delegate(Controller x, Controller y)
					   {
							return x.ControllerName.CompareTo(y.ControllerName);
					   }
			);

			// Clearing first lets the box be refilled for a new type or location without piling up
			// entries from earlier calls.
			box.Items.Clear();
			for (int i = 0; i < list.Count; i++)
			{
                // The name field is blanked on each controller before its display name is read, so
                // this box can show different text than the repository overload for the same
                // controller.
                list[i].name = string.Empty;
				box.Items.Add(list[i].getDisplayName());
			}
		}

		#region "Used for controller config"

		public RepositoryItemComboBox getCalStepValueTypes()
		{
			RepositoryItemComboBox rep = new RepositoryItemComboBox();
			for (int i = 0; i < CalibrationStep.validValueTypes.Length; i++)
			{
				rep.Items.Add(CalibrationStep.validValueTypes[i]);
			}
			return rep;
		}

		public RepositoryItemComboBox getCalStepTypes()
		{
			RepositoryItemComboBox rep = new RepositoryItemComboBox();
			for (int i = 0; i < CalibrationStep.validStepTypes.Length; i++)
			{
				rep.Items.Add(CalibrationStep.validStepTypes[i]);
			}
			return rep;
		}

		public RepositoryItemComboBox getComPorts(List<string> used)
		{
			RepositoryItemComboBox rep = new RepositoryItemComboBox();
			string[] ports = SerialCommPort.getAvailablePorts();
			for (int i = 0; i < ports.Length; i++)
			{
				// A null used list offers every port; otherwise listed ports are skipped, e.g.
				// ports COM1 and COM3 with used {COM1} give COM3.
				if ((used == null) || (used != null && !used.Contains(ports[i])))
				{
					rep.Items.Add(ports[i]);
				}
			}
			// Switch-1 is added after the filter, so it is offered even when listed in used, and
			// Sorted then orders it among the ports.
			rep.Items.Add("Switch-1");
			rep.Sorted = true;
			return rep;
		}

		public void getComPorts(ComboBox box, List<string> used)
		{
			// Unlike the repository overload, the box is not cleared, sorted or given Switch-1, so
			// ports are appended after any items it already holds.
			string[] ports = SerialCommPort.getAvailablePorts();
			for (int i = 0; i < ports.Length; i++)
			{
				if ((used == null) || (used != null && !used.Contains(ports[i])))
				{
					box.Items.Add(ports[i]);
				}
			}
		}
		#endregion
	}
}
