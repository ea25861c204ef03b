/*
 * Estimates how much battery charge a gauge uses in one sample interval at a given temperature.
 * The constructor fills a table of awake and sleep currents at three temperatures for two sensor
 * families, then fits polynomial coefficients to that table. calcBatteryUsage does not use those
 * coefficients: it interpolates the table linearly. It returns current in amps times time in
 * hours. If the table or noPts changes, getCoeffs must be called again to refresh the fits.
 */
using System;
using MELDARA.Common;
namespace MELDARA.Gauge
{
    public class CurrentReq
    {
       public double awakeTime;
       public byte noPts, capFit, quartzFit;
       /// <summary>
       /// Point tables hold up to 10 temperatures. The coefficient arrays hold up to 5 terms, so a
       /// fit order of at most 4.
       /// </summary>
       public double[] temp = new double[10];
       public double[] capawakeCurrent = new double[10];
       public double[] capSleepCurrent = new double[10];
       public double[] quartzSleepCurrent = new double[10];
       public double[] quartzawakeCurrent = new double[10];
       public double[] capawakeCoef = new double[5];
       public double[] capSleepCoef = new double[5];
       public double[] quartzawakeCoef = new double[5];
       public double[] quartzSleepCoef = new double[5];
        public CurrentReq()
        {
            init();
            getCoeffs();
        }

        // Based on Crystal Tech Estimate.
        public void init()
        {
            awakeTime = 3.0 / 3600.0;  // 3 sec , Then sleep until next sample/ packet header. 
            // Indices 0 to 2 hold the measured points, so with noPts 3 the table in use is
            // all three measured points.
            noPts = 3;
            capFit = 2;
            quartzFit = 2;
            
            temp[0] = 76;
            temp[1] = 300;
            temp[2] = 350;

            capawakeCurrent[0]  = 0.02073;
            capSleepCurrent[0] = 0.0053;

            capawakeCurrent[1]  = 0.02319;
            capSleepCurrent[1] = 0.0053;

            capawakeCurrent[2]  = 0.02568;
            capSleepCurrent[2] = 0.0061;

            quartzawakeCurrent[0]  = 0.02073;
            quartzSleepCurrent[0] = 0.0053;

            quartzawakeCurrent[1]  = 0.02319;
            quartzSleepCurrent[1] = 0.00526;

            quartzawakeCurrent[2]  = 0.02568;
            quartzSleepCurrent[2] = 0.0061;


        }

        public void getCoeffs()
        {
            int i;
            double[] xp, yp, yp2; 

            // All four coefficient arrays are zeroed, so a fit that is skipped below leaves zeros.
            for (i = 0; i < capawakeCoef.Length; i++)
            {
                capawakeCoef[i] = capSleepCoef[i] = quartzawakeCoef[i] = quartzSleepCoef[i] = 0.0;
            }

            // A fit runs only when there are more points than the fit order. With 3 points and
            // order 2, the quadratic (3 terms, capFit + 1) passes through all three points.
            if (noPts > capFit)
            {
                xp = new double[noPts];
                yp = new double[noPts];
                yp2 = new double[noPts];
                for (i = 0; i < noPts; i++)
                {
                    xp[i] = temp[i];
                    yp[i] = capawakeCurrent[i];
                    yp2[i] = capSleepCurrent[i];
                }
                MathHelper.polyFit(xp, yp, 30, noPts, capFit + 1, capawakeCoef);
                MathHelper.polyFit(xp, yp2, 30, noPts, capFit + 1, capSleepCoef);
            }
            if (noPts > quartzFit)
            {
                xp = new double[noPts];
                yp = new double[noPts];
                yp2 = new double[noPts];

                for (i = 0; i < noPts; i++)
                {
                    xp[i] = temp[i];
                    yp[i] = quartzawakeCurrent[i];
                    yp2[i] = quartzSleepCurrent[i];
                }

                MathHelper.polyFit(xp, yp, 30, noPts, quartzFit + 1, quartzawakeCoef);
                MathHelper.polyFit(xp, yp2, 30, noPts, quartzFit + 1, quartzSleepCoef);
            }

        }

        // sample rate in seconds.
        // Return   energy used.
        public double calcBatteryUsage( double tempc, double sampleRateInSeconds, int toolType)
        {
            double awakeI, sleepI;
            int j, i;
            double secs;
            Boolean rangeDone;
            double ret, rateHrs, deltaT;

            
            rateHrs = sampleRateInSeconds / 3600.0;
            
            // Damping osc gauges. 
            if (toolType == 50)  // use TWH calc. 
            {
                // Example: a 10 s rate gives (10 - 1) * 0.0025 + 0.0035 = 0.026 A·s, and after the
                // division by 3600 about 7.2e-6.
                awakeI = 3500 * .000001;  // Mote uses 3.5mA for 1sec.
                sleepI = 2500 * .000001;  // Mote uses 2.5mA per sec after 1 second.
                if (sampleRateInSeconds <= 1.0)
                {
                    ret = awakeI;
                }
                else
                {
                    ret = (sampleRateInSeconds - 1.0) * sleepI + awakeI;
                }

                ret = ret / 3600.0;  // return Energy
                return ret;
            }
            // Tool types 50 returned above. From here the temperature table is used, which needs
            // noPts of at least 2 and strictly rising temps so that the deltaT span is non-zero.
            j = i = 1;
            rangeDone = false;
            double tempp;
            tempp = tempc;
            // The temperature is clamped to the table range. For example, 400 becomes 350 and 20
            // becomes 76.
            if (tempp < temp[0]) 
            {
                tempp = temp[0];
            }
            if (tempp > temp[noPts - 1]) 
            {
                tempp = temp[noPts - 1];
            }
            // Example with the table above: t = 150 gives j = 1, and deltaT = (150 - 76) / (300 -
            // 76), about 0.33.
            do 
            {
                // j stays between 1 and noPts - 1, so temp[j - 1] and temp[j] always bracket the
                // clamped temperature. Example: 320 gives j = 2 and deltaT = (320 - 300) / 50 =
                // 0.4.
                if (i < noPts - 1 && tempp >= temp[i]) 
                {
                    j = ++i;
                }
                else 
                {
                    rangeDone = true;
                }
            }
            while(!rangeDone && i < noPts);
            deltaT = (tempp - temp[j - 1]) / (temp[j] - temp[j - 1]);

            // Tool types 2 and 3 use the cap currents. Every other type except 50 uses the quartz
            // currents.
            if (toolType >= 2 && toolType <= 3)
            {
                awakeI = capawakeCurrent[j - 1] + (capawakeCurrent[j] - capawakeCurrent[j - 1]) * deltaT;
                sleepI = capSleepCurrent[j - 1] + (capSleepCurrent[j] - capSleepCurrent[j - 1]) * deltaT;
            }
            else
            {
                awakeI = quartzawakeCurrent[j - 1] + (quartzawakeCurrent[j] - quartzawakeCurrent[j - 1]) * deltaT;
                sleepI = quartzSleepCurrent[j - 1] + (quartzSleepCurrent[j] - quartzSleepCurrent[j - 1]) * deltaT;
            }

            // Example at 76 with a 60 s rate: 0.02073 * 3/3600 + 0.0053 * 57/3600 is about
            // 1.01e-4. A rate of 3 s or less counts the whole interval as awake.
            if(rateHrs == 0.0)
                ret = rateHrs;  // sleep the entire time. System crash probably!
            else if (rateHrs <= awakeTime)
                 ret = rateHrs * awakeI;    // Completely awake time.
            else  
                ret = awakeI * awakeTime + sleepI * (rateHrs - awakeTime); // Some awake some asleep

            return ret;
        }
    }
}
