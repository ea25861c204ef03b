/*
 * Saves a two-register Modbus map to a temporary file, loads it into an empty MBMap, and checks
 * that the count, the order and the fields come back.
 */
using System.IO;
using MELDARA.Common;
using Xunit;

namespace Tests.Common
{
    public class MBMapTests
    {
        [Fact]
        public void mapSavesAndLoadsRegisters()
        {
            // GetTempFileName creates an empty file and returns its path.
            string fn = Path.GetTempFileName();
            MBMap map = new MBMap("DataPro", "Test", 3);
            map.variables.Add(new MBVar { reg = 40001, name = "Pressure", type = MBVar.MBVarType.MB_Float, units = "psi", description = "Tubing pressure" });
            map.variables.Add(new MBVar { reg = 40003, name = "Temp", type = MBVar.MBVarType.MB_Int, decPt = 1, units = "C", description = "Tubing temperature" });
            map.saveFile(fn);
            MBMap back = new MBMap();
            back.loadMap(fn);
            Assert.Equal(2, back.variables.Count);
            Assert.Equal(40003, back.variables[1].reg);
            Assert.Equal("Temp", back.variables[1].name);
            // Checks the type of the first entry and the register and name of the second, so a
            // reordered load fails.
            Assert.Equal(MBVar.MBVarType.MB_Float, back.variables[0].type);
        }
    }
}
