/*
 * Drives an impedance analyzer box over a serial port and turns its raw replies into complex
 * reflection readings. AIM_Init probes the box with "V" to choose baud rate and model, which sets
 * how many bytes ReadPoint expects. It then sends setup commands. ReadPoint sends one frequency
 * command, checks the fixed-size binary reply against its checksum and converts the two 16-sample
 * sets into impedance and reflection values. AIM_AnalyzeCable sweeps through ReadPoint to derive
 * length, attenuation, a phase rate and a circle center, which later readings use when
 * dDerotationActive is nonzero. An AIM_Init overload must run first, since the port and model come
 * from it.
 */
using System;
using System.Threading;
using System.IO;
using MELDARA.Common;

namespace MELDARA.Gauge
{
  /// <summary>
  /// One reading. nError is 0 on success; ReadPoint sets 1 for a short reply or an out-of-range
  /// frequency word, and 2 for a checksum mismatch.
  /// </summary>
  public class AIM_read             // OR ANALYZER READING
  {
    public double freq;
    public double impReal { get; set; }
    public double impImag { get; set; }
    public double rhoReal { get; set; }
    public double rhoImag { get; set; }
    public int nError;
    public double dist { get; set; }

    public AIM_read()
    {
      freq = rhoReal = rhoImag = impReal = impImag = 0;
      nError = 0;
      dist = 0;
    }
  }

  public class AIM_driver
  {

    public enum BoxModel
	{AIM4170, AIM4300};
    

	/// <summary>
	/// Shared scratch array for ReadPoint replies and for the relay, averaging and macro commands,
	/// so each of those calls overwrites what the last one left here.
	/// </summary>
	byte[] Buffer = new byte[200];
    
    
    BoxModel attachedModel;

	/// <summary>
	/// Reference value in the (Y - Z0)/(Y + Z0) step of ReadPoint.
	/// </summary>
	double Z0 = 65.0;

	/// <summary>
	/// Number of bytes ReadPoint waits for and checks; setBoxParticulars resets it from
	/// attachedModel.
	/// </summary>
	int ReadPointReturnSize = 72; // or, for the AIM4300, 67

	/// <summary>
	/// dFeet through dCenterY are outputs of AIM_AnalyzeCable; ReadPoint reads dDerotation,
	/// dDerotationActive and the center.
	/// </summary>
	public double dFeet;
	public double dAtten;
	public double dRadiansPerHertz;
	public double dDerotation;
	public double dDerotationActive;
	public double dCenterX;
	public double dCenterY;
	/// <summary>
	/// 0 means open and 1 means closed; it starts at 0, so the first AIM_CloseRelay sends its
	/// command and AIM_OpenRelay does nothing until then.
	/// </summary>
	int nRelayClosed;
    
    public SerialCommPort serialport;

    /// <summary>
    /// Reference reflection stored by ScanRef from its last successful reading.
    /// </summary>
    public double dRhoReal0;
    public double dRhoImag0;

    public AIM_driver()
    {
    }
    public string lastError;
    /// <summary>
    /// Creates the port only if none exists yet, then returns 1 if it failed to open, otherwise the
    /// 0, 2 or 3 from the overload below.
    /// </summary>
    public int AIM_Init(string sSerialPort, int nAverageParameter)
    {
        if (serialport == null)
        {
            serialport = new SerialCommPort(sSerialPort);
        }
        serialport.open();
        if (serialport.isOpen() == false)
        {
            return 1;
        }
        
        return AIM_Init( nAverageParameter);
    }

    public void setBoxParticulars()
    {
      // Must run after attachedModel is known, or ReadPoint reads the wrong number of bytes.
      if (attachedModel == BoxModel.AIM4300)
      {
          ReadPointReturnSize = 67;
      }
      else
      {
          ReadPointReturnSize = 72;
      }
    }

    // performs the actual box initialization, changing the baud rate if needed
    public int AIM_Init(int nAverageParameter)
    {
		// Returns 0 on success, 2 when the second "V" reply is 100 bytes or shorter, and 3 on a
		// TimeoutException.
		int rep;
		const int nSize = 200;
		byte[] daData = new byte[nSize];

		serialport.clearAll();

        try
        {


            serialport.write("V");
            AIM_WaitMs(200);
            rep = serialport.readAll(daData);

            // A first "V" reply that fills all 200 bytes marks the AIM4300 model: the port moves
            // to 115200 baud and the query repeats. Otherwise attachedModel keeps its prior value,
            // AIM4170 on a new object since it is the first enum member.
            if (rep == 200)
              {           
              serialport.setBaudRate(115200);
              serialport.write("V");
              AIM_WaitMs(200);

                rep = serialport.readAll(daData);

              attachedModel = BoxModel.AIM4300;
              }
            if (rep > 100)
            {

                // The command is sent twice, each followed by a read that drains the echo.
                serialport.write("ZRD1000");            // Switch off WDT
                AIM_WaitMs(30);   // wait a bit

                rep = serialport.readAll(daData);

                serialport.write("ZRD1000");            // Switch off WDT
                AIM_WaitMs(30);                        // wait a bit
                rep = serialport.readAll(daData);
            }

            // Drains any remaining bytes, then queries "V" again; only this reply's length decides
            // success.
            AIM_WaitMs(100);
            rep = serialport.readAll(daData);
            serialport.write("V");
            AIM_WaitMs(200);
            rep = serialport.readAll(daData);

            if (rep > 100)
            {
                serialport.write("ZRD1000");            // Switch off WDT
                AIM_WaitMs(30);   // wait a bit

                rep = serialport.readAll(daData);

                serialport.write("ZRD1000");            // Switch off WDT
                AIM_WaitMs(30);                        // wait a bit
                rep = serialport.readAll(daData);
                // Same four bytes as AIM_OpenRelay, sent without touching nRelayClosed.
                daData[0] = (byte)'K';
                daData[1] = (byte)'(';
                daData[2] = (byte)'K';
                daData[3] = 0xa8;

                serialport.write(daData, 4);   

                AIM_WaitMs(100);   // wait a bit

                // set averaging
                daData[0] = (byte)'J';
                // The cast keeps only the low byte, so 256 would be sent as 0.
                daData[1] = (byte)nAverageParameter;
                serialport.write(daData, 2);   

                AIM_WaitMs(100);   // wait a bit

                serialport.write("D0");

                AIM_WaitMs(50);   // wait a bit
                rep = serialport.readAll(daData);

                // Runs only on the success path, after attachedModel has been settled above.
                setBoxParticulars();

            }
            else
            {
                return 2;
            }
        }
        catch (TimeoutException e)
        {
            Console.Write(e);
            return 3;
        }

        return 0;
    }

    public void AIM_Close()
    {
		if (serialport!=null)
		{
			// Sends the open command only if the relay is recorded as closed.
			AIM_OpenRelay();
            serialport.close();
		}
    }

    public bool isRelayClosed()
    {
        return nRelayClosed == 1;
    }

    public void AIM_OpenRelay()
    {
		if (nRelayClosed==1)
		{
			Buffer[0]=(byte)'K';
			Buffer[1]=(byte)'(';
			Buffer[2]=(byte)'K';
			Buffer[3]=0xa8;
			serialport.write(Buffer,4);				// Open relay 1
            AIM_WaitMs(100);   // wait a bit
            nRelayClosed = 0;
		}
    }

    public void AIM_CloseRelay()
    {
        if (nRelayClosed == 0)
        {
            Buffer[0] = (byte)'K';
            Buffer[1] = (byte)'+';
            Buffer[2] = (byte)'K';
            Buffer[3] = 0xab;
            serialport.write(Buffer, 4);   // close relay 1 only
            AIM_WaitMs(100);   // wait a bit
            nRelayClosed = 1;
        }
    }

	// analyze current cable
    public int AIM_AnalyzeCable(int nLog)
    {
		// Sweeps 200 points to estimate the average phase step, then 100 more to find the circle
		// center. Returns 0, or the ReadPoint error that stopped the first sweep. The relay is
		// closed for the sweep and opened again on both paths.
		double freq,stepfreq,pr,pi;
		double[] ptrealrho= new double[200];                
		double[] ptimagrho= new double[200];                
		double[] ptoffset=new double[200];                  
		double[] ptdelayangle=new double[200];              

		// The first sweep starts at 1,000,000 Hz and steps 10,000 Hz, so 200 points end at
		// 2,990,000 Hz.
		const double minstep = 1000000;                      
		double feetperdoubleangle;
		double dC = 9.8208e8;
		double ctflengthfrac = 0.66;
		double PhaseDiffWrap;

	  const int nLen = 1000;
		string[] ppcLog = null;
		double PhaseWrap = 0;
		int ntot = 0;
      
      int nPointCount = 200;
      int nIsTooBig = 0;

	  if (nLog==1)                                     
	  {
		  ppcLog = new string[nLen];      
	  }

      AIM_read thisPoint = new AIM_read();

     // Turns derotation off so this sweep sees raw reflection values.
     dDerotationActive = 0;

     stepfreq = 10000;
     pi = 0;

     freq = minstep;

     AIM_CloseRelay();


		for (int i=0;i<nPointCount;i++)
		{
            // An error breaks out with thisPoint still holding it, which makes the check after the
            // loop skip every calculation.
            thisPoint = ReadPoint(freq);

            if (thisPoint.nError > 0)
            {
                break;
            }

				ptrealrho[i] = thisPoint.rhoReal;          
				ptimagrho[i] = thisPoint.rhoImag;

				ptoffset[i] = freq;

				// pr is the previous point's phase. The difference is wrapped into [-π, π]; for
				// example 3.0 then -3.0 gives -6.0, which becomes 0.283.
				pr = pi;
				pi = Math.Atan2(ptimagrho[i],ptrealrho[i]);
				PhaseDiffWrap = pi - pr;
				// wrap it
				if (PhaseDiffWrap>Math.PI)
				{
					PhaseDiffWrap-=2*Math.PI;
				}
				if (PhaseDiffWrap<-Math.PI)
				{
					PhaseDiffWrap+=2*Math.PI;
				}    
				// The first point has no predecessor, so its step is 0 and it is left out of ntot;
				// 200 good points give ntot = 199.
				if (i==0)
				{
					PhaseDiffWrap=0;
				}
				ptdelayangle[i]=PhaseDiffWrap;
				if (i>0)
				{
					PhaseWrap += PhaseDiffWrap;
					ntot++;
				}
				
				if (nLog==1)                                     // then QA logging required
				{
                    ppcLog[i] = string.Format("{0:0.},{1:0.000},{2:0.000},{3:0.000}", freq, ptrealrho[i], ptimagrho[i], ptdelayangle[i]);
				}

				freq+=stepfreq;
			
		}
		// if no error
		if (thisPoint.nError==0)
		{
			if (nLog==1)                                      // then QA logging required
			{
					File.WriteAllLines("out2.csv",ppcLog);   
			}
			// Calculate feet length
		    PhaseWrap /= ntot;              
			// PhaseWrap is now the mean phase step per 10 kHz. For -0.01 rad: feetperdoubleangle =
			// 0.01, dDerotation = -1e-6 rad/Hz, and dFeet = 0.5·0.66·0.01·9.8208e8/(2π·10000) ≈
			// 51.58.
			feetperdoubleangle=-PhaseWrap;
			dDerotation = -feetperdoubleangle/stepfreq;
			dFeet = 0.5*ctflengthfrac*feetperdoubleangle*dC / (2*Math.PI*stepfreq);
			// Return loss of the first point in dB; |rho| = 0.5 gives about 6.02.
			dAtten =-20*(Math.Log10(Math.Sqrt(ptrealrho[0]*ptrealrho[0]+ptimagrho[0]*ptimagrho[0])));

			// Do a dummy set of points, to perform a circle fit.
			double xmax=-999;
			double xmin=999;
			double ymax=-999;
			double ymin=999;
            freq = 4000000;
            
			for (int i=0;i<100;i++)     
			{
                thisPoint = ReadPoint(freq);
                if (thisPoint.nError == 0)
                {
                if (thisPoint.rhoReal > xmax)
                    xmax = thisPoint.rhoReal;
                if (thisPoint.rhoReal < xmin)
                    xmin = thisPoint.rhoReal;
                if (thisPoint.rhoImag > ymax)
                    ymax = thisPoint.rhoImag;
                if (thisPoint.rhoImag < ymin)
                    ymin = thisPoint.rhoImag;
                }
				// Each step is 2π/(100·dDerotation) Hz, so 100 steps span one full turn of phase;
				// with negative dDerotation the frequency goes down from 4 MHz.
				freq+=((2*Math.PI)/(dDerotation*100));
			}
			// The center is the midpoint of the bounding box of the sampled points, not a
			// least-squares fit.
			dCenterX=0.5*(xmax+xmin);
			dCenterY=0.5*(ymax+ymin);
		}
		else           // an error response has already been set above
		{
			nIsTooBig=thisPoint.nError;
		}
		
		AIM_OpenRelay();
		return nIsTooBig;
    }

    /// <summary>
    /// Sample standard deviation with the n - 1 divisor. nCount = 1 gives 0/0, which is NaN for
    /// doubles.
    /// </summary>
    public double StandardDeviation(double[] daArray, int nCount)
    {

        double dMean = 0;
        double dSumSquared = 0;
        double dTemp;
        int i;

        for (i = 0; i < nCount; i++)
        {
            dMean += daArray[i];
        }

        dMean /= (double)nCount;

        for (i = 0; i < nCount; i++)
        {
            dTemp = daArray[i] - dMean;
            dSumSquared += dTemp * dTemp;
        }

        return Math.Sqrt(dSumSquared / (double)(nCount - 1));


    }

    //! build the pll setup command for the AIM4300

    public void AIM_4300B(double freq, byte[] data, AIM_read this_read, bool HighXtalQ)
    {
        // Fills data with 19 bytes: 'E', a divider byte, a setup byte, then two 8-digit uppercase
        // hex words. freq is in MHz. The divider byte is (14-5)·16 + (13-5) = 152.
        double temp;
        Int64 i, j;
        double f1 = 1.0;
        double delta_f = 0.00268539;
        int f1_divide = 14;
        int f2_divide = 13;
        double fave = 50.0;
        double two32 = Math.Pow(2, 32);
        string sCom;
        int byteindex = 0;

        this_read.nError = 0;

        double f0 = freq * f1;
        temp = (freq + delta_f) * f1;


        // pll header
        data[byteindex++] = (byte)'E';

        i = (f1_divide - 5) * 16 + (f2_divide - 5);

        data[byteindex++] = (byte)i;


        //setup pll
        if (HighXtalQ == true)
            data[byteindex++] = 0x13;
        else
            data[byteindex++] = 0x09;

        // For 1 MHz: 1/(50·14)·2^32 ≈ 6135667.57, which rounds to 6135668 = 0x5D9F74 and is sent
        // as "005D9F74".
        i = System.Convert.ToInt64((f0 / (fave * f1_divide)) * two32);
        j = Math.Abs(i);
        sCom = string.Format("{0:X}", j);
        if (sCom.Length < 8)
        {
            for (int k = 0; k < 8 - sCom.Length; k++)
            {
                data[byteindex++] = (byte)'0';
            }
        }
        foreach (char c in sCom)
        {
            data[byteindex++] = (byte)c;
        }

        // The second word uses the offset frequency and divider 13.
        i = System.Convert.ToInt64(Math.Abs(temp / (fave * f2_divide)) * two32);
        j = i;
        sCom = string.Format("{0:X}", j);


        // The word passes 8 hex digits once freq + delta_f reaches 650 MHz. It then returns nError
        // 1 with data only partly filled.
        if (sCom.Length > 8)
        {
            this_read.nError = 1;
            return;
        }
        if (sCom.Length < 8)
        {


            for (int k = 0; k < 8 - sCom.Length; k++)
            {
                data[byteindex++] = (byte)'0';
            }
        }


        foreach (char c in sCom)
        {
            data[byteindex++] = (byte)c;
        }
    }
      
      // as per old ReadPoint but with HighQXtal unspecified, assumed false
    public AIM_read ReadPoint(double freq)
    {
        // Uses the false setup byte path in AIM_4300B.
        return ReadPoint(freq, false);
    }

    /// <summary>
    /// Sends one frequency command, reads the reply and decodes it. A failure returns a reading
    /// with nError set and zero values.
    /// </summary>
    public AIM_read ReadPoint(double freq, bool HighQXtal)
    {
        // Freq (Hz) 
        int a;
        int Freqint, i, nRead;
        string daData;
        int dcheckcnt;
        double rfi, rfq, refi, refq;
        double yl2r, yl2i, yr2r, yr2i;
        double zlr, zli, zrr, zri;
        double[] Samplers = new double[16];
        double[] Samplei = new double[16];

        rfi = rfq = refi = refq = 0;

        AIM_read rReading = new AIM_read();
        rReading.freq = freq;

        serialport.clearAll();

        // Used only on the non-AIM4300 path: 1,000,000 Hz gives 10737418, sent as "U00A3D70A".
        Freqint = (int)Math.Round(freq * 10.737418);

        if (attachedModel == BoxModel.AIM4300)
        {
            byte[] data2 = new byte[19];

            // AIM_4300B takes MHz. On an encoding error nothing is sent.
            AIM_4300B(freq/1E6, data2, rReading,HighQXtal);

            if (rReading.nError ==0)
            {
                serialport.write(data2, data2.Length);
            }
            else
            {
                return rReading;
            }
            
        }
        else
        {
            daData = string.Format("U{0:X08}", Freqint);
            serialport.write(daData);
        }

        // A short or missing reply within the 10,000 timeout argument gives nError 1.
        nRead = serialport.read(Buffer, 0, ReadPointReturnSize,10 * 1000);

        if (nRead < ReadPointReturnSize)
        {
            rReading.nError = 1;
            return rReading;
        }

        dcheckcnt = 0;
        if (attachedModel == BoxModel.AIM4300)
        {
            i = 0;

            for (int j = 0; j < 16; j++)
            {
                // C# evaluates operands left to right, so the first byte is the high byte of each
                // big-endian word.
                a = 256 * Buffer[i++] + Buffer[i++];
                dcheckcnt += a;
                Samplers[j] = a;
            }

            // Reads 17 words but keeps 16; the 17th counts only toward the checksum. 33 words fill
            // bytes 0–65.
            for (int j = 0; j < 17; j++)
            {
                a = 256 * Buffer[i++] + Buffer[i++];
                dcheckcnt += a;
                if (j < 16)
                {
                    Samplei[j] = a;
                }
            }

            // The sum is shifted right 4 and masked to one byte, then compared with the last reply
            // byte.
            dcheckcnt = dcheckcnt >> 4;
            dcheckcnt = dcheckcnt & 0x00FF;
            dcheckcnt = dcheckcnt & 0xFFFF;

            nRead = Buffer[ReadPointReturnSize - 1];
        }
        else
        {
            // Header words at bytes 0–3, samples at 4–67 and a word at 68–69 are all summed, kept
            // to 16 bits and compared with the word at 70–71.
            dcheckcnt += 256 * Buffer[0] + Buffer[1];
            dcheckcnt += 256 * Buffer[2] + Buffer[3];

            i = 4;
            for (int j = 0; j < 16; j++)
            {
                a = 256 * Buffer[i++] + Buffer[i++];
                dcheckcnt += a;
                Samplers[j] = a;
            }

            for (int j = 0; j < 16; j++)
            {
                a = 256 * Buffer[i++] + Buffer[i++];
                dcheckcnt += a;
                Samplei[j] = a;
            }

            a = 256 * Buffer[68] + Buffer[69];
            dcheckcnt += a;
            dcheckcnt &= 0xFFFF;

            nRead = 256 * Buffer[70] + Buffer[71];                     //! use the last two bytes returned by hardware for error test
        }
        double theta = 0;
        
        if (dcheckcnt == nRead)            // if error test says ok
        {
            // Theta steps π/8 through one full cycle, a single-bin DFT. Dividing by 8 turns a
            // sampled A·cos into amplitude A, since the 16 squared cosines sum to 8.
            for (int j = 0; j < 16; j++)
            {
                rfi += Samplers[j] * Math.Cos(theta);
                rfq += Samplers[j] * Math.Sin(theta);
                refi += Samplei[j] * Math.Cos(theta);
                refq += Samplei[j] * Math.Sin(theta);
                theta += (Math.PI / 8);
            }
            rfi /= 8;
            rfq /= 8;
            refi /= 8;
            refq /= 8;

            // Complex division ref/rf. It is then scaled by 100 and 50 is taken from the real
            // part, so a ratio of 1+0j gives 50.
            yl2r = (refi * rfi + refq * rfq) / (rfi * rfi + rfq * rfq);
            yl2i = (refq * rfi - refi * rfq) / (rfi * rfi + rfq * rfq);

            yl2r *= 100;
            yl2i *= 100;

            yl2r -= 50;

            // zl = (Y - Z0)/(Y + Z0); Y = 50 gives -15/115 ≈ -0.1304, and Y = 65 gives 0.
            yr2r = yl2r - Z0;
            yr2i = yl2i;

            zrr = yl2r + Z0;
            zri = yl2i;

            zlr = (yr2r * zrr + yr2i * zri) / (zrr * zrr + zri * zri);
            zli = (yr2i * zrr - yr2r * zri) / (zrr * zrr + zri * zri);

            if (dDerotationActive != 0)
            {
                // Rotates the point about the center by -freq·dDerotation. The result stays
                // relative to the center and is not shifted back.
                theta = freq * dDerotation;

                double drtemp = (zlr - dCenterX) * Math.Cos(theta) + (zli - dCenterY) * Math.Sin(theta);
                double dztemp = -(zlr - dCenterX) * Math.Sin(theta) + (zli - dCenterY) * Math.Cos(theta);

                zlr = drtemp;
                zli = dztemp;
            }
            rReading.rhoReal = zlr;
            rReading.rhoImag = zli;
            rReading.impReal = yl2r;
            rReading.impImag = yl2i;
        }
        else
        {
            // A checksum mismatch leaves all values at 0.
            rReading.nError = 2;
        }
        return rReading;
    }

        //! nAverageCount - 1 = minimum averaging
        //! nAverageCount - 2 = 2 averages
        //! nAverageCount - 3 = 4 averages
        //! nAverageCount - 4 = 8 averages etc

        public void AIM_SetAveraging(int nCount)
    {
	        // The same two-byte command AIM_Init sends. The count is cast to a byte.
	        Buffer[0]=(byte)'J';                    //! J is the set averaging command
            Buffer[1] = (byte)nCount;
            serialport.write(Buffer, 2);                        
            AIM_WaitMs(16);                         //! wait 2 chars to be sure to flush echo

    }
    
    public void AIM_PreScan()                                 // this repeats advanced macros
    {
        Buffer[0]=(byte)'Y';        // advanced macros
        Buffer[1]=(byte)'%';        // start point for advanced macros
        Buffer[2]=(byte)'d';
        Buffer[3]=(byte)')';
        Buffer[4]=(byte)'c';
        Buffer[5]=(byte)26;         // one command per receive
        Buffer[6]=(byte)127;        // infinite loop
        serialport.write(Buffer, 7);               // send 7 bytes.
        AIM_WaitMs(1);  // wait a bit
    }
    
    public void AIM_EndScan()                                 // stops macro
    {
        // After 'B', two reply bytes are awaited. Any exception from that read is swallowed so the
        // caller carries on.
        Buffer[0]=(byte)'B';                                  // B stops advanced macros
        serialport.write(Buffer, 1);               // send 1 byte.

        try
        {
            serialport.read(Buffer, 0, 2, 10 * 1000);
        }
        catch
        {
        }
        AIM_WaitMs(50); // wait a bit
        
    }

    public void AIM_WaitMs(int nTimeMs)
    {

        // Blocks the calling thread, so every command wait here holds up the caller.
        Thread.Sleep(nTimeMs);
    }

    public bool ScanRef(double dFreq)
    {
      //! gets a point, records this reference
      const int nReps = 2;
      int i;
	
	    // Cleared on entry, so a true result always leaves it empty.
	    lastError = "";
	    
      AIM_read thispoint = new AIM_read();

	    for (i=0;i<nReps;i++)
	    {
		    // Takes two readings and keeps only the second as the reference. The first error
		    // returns false and leaves dRhoReal0 and dRhoImag0 unchanged.
		    thispoint = ReadPoint(dFreq);
        if (thispoint.nError > 0)
		    {
			    lastError = string.Format("Error reading point i={0} error={1}", i,thispoint.nError);
          return false;
		    }
	    }

	    dRhoReal0 = thispoint.rhoReal;
	    dRhoImag0 = thispoint.rhoImag;

	    return true;
    }
  }
}
