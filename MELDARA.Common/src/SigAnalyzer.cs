/*
 * Decodes bytes from a sampled waveform. xs holds sample positions and ys holds levels, both read
 * through ToString and int.TryParse, and scan walks them once: each stretch above midSig becomes 0
 * bits and each stretch below it becomes 1 bits. Bits gather in bitsV, with their positions in
 * bitsX and widths in bitsW. Frames of ten bits (a start bit, eight data bits least significant
 * first, and a stop bit) are packed into bytes, and bx and by receive four corner points per
 * pulse. The caller must fill xs and ys before scan, which calls init itself and so replaces every
 * output list.
 */
using System.Collections;

namespace MELDARA.Common
{
    public class SigAnalyzer
    {
        public int stableTime;
        public int noSig;
        public int lowSig;
        public int midSig;
        public int highSig;
        public int minSig;
        public int maxSig;
        public int minTime;
        public int maxTime;
        public ArrayList bx;
        public ArrayList by;
        public ArrayList xs;
        public ArrayList ys;
        public ArrayList bitsX;
        public ArrayList bitsV;
        public ArrayList bitsW;
        public ArrayList bytes;

        public void init()
        {
            // noSig is also the baseline level stored in by for the outer corners of each pulse.
            noSig = 1818;

            // With noSig 1818, lowSig is 2272 and highSig is 2727, so midSig is 2272 + 455 / 2 =
            // 2499, the threshold used for every crossing in scan.
            lowSig = noSig * 125 / 100;
            highSig = noSig * 150 / 100;
            midSig = lowSig + (highSig - lowSig) / 2;

            by = new ArrayList();
            // Only the output lists are created here; xs and ys are left as the caller set them.
            bx = new ArrayList();
            bitsX = new ArrayList();
            bitsV = new ArrayList();
            bitsW = new ArrayList();
            bytes = new ArrayList();
        }

        public void scan()
        {
            int index = 0;
            int yInt = 0;
            int xInt = 0;
            int newWindow;
            int n = ys.Count;

            bool flagStartDown = false;
            bool flagStartUp = false;
            bool flagHitMin = false;
            bool flagHitMax = false;
            bool newByte = false;
            bool flagEndBit = false;

            int x1, x2, y1, y2, z1, t2;
            // BITSIZE is the width of one bit in x units. STEPSIZE (300) and ENDBIT (2000) are
            // fixed here from the starting 200 and do not follow BITSIZE afterwards.
            int BITSIZE = 200;
            int numBits = 10;
            int STEPSIZE = BITSIZE * 150 / 100;
            int ENDBIT = BITSIZE * 10;

            // parray and carray hold the four corners of the current pulse as position and level
            // pairs, copied into bx and by when the pulse closes.
            int[] parray = new int[4];
            int[] carray = new int[4];

            init();

            // Index 0 seeds the previous sample and the min/max range; the loop starts at 1, with
            // index moving in step with j.
            int.TryParse(xs[index].ToString(), out xInt);
            int.TryParse(ys[index].ToString(), out yInt);

            minSig = yInt;
            maxSig = yInt;

            x2 = xInt;
            y2 = yInt;
            x1 = xInt;
            // y1 holds a position, not a level, here and throughout scan.
            y1 = xInt;

            index = 1;

            t2 = 0;

            newByte = true;

            // The loop count comes from xs, so ys must have at least as many entries.
            n = xs.Count;

            // z1 is the position of the last crossing or gap, and newWindow is measured from it.
            z1 = xInt;

            for (int j = 1; j < n; j++)
            {

                int.TryParse(xs[index].ToString(), out xInt);
                int.TryParse(ys[index].ToString(), out yInt);

                if (yInt < minSig)
                    minSig = yInt;
                if (yInt > maxSig)
                    maxSig = yInt;

                newWindow = xInt - z1;
                // No crossing for more than 1.5 bit widths means the line is idle or holding a
                // long run. A frame with nine bits is completed here, and a gap over ENDBIT drops
                // the partial state.
                if (newWindow > STEPSIZE)
                {
                    if ((!newByte) && (bytes.Count >= 0x8 + 2))
                    {
                        newByte = true;
                        numBits = 10;   // restore windows on new New Byte
                        bytes.Clear();

                        bitsV.Clear();
                        bitsX.Clear();
                        bitsW.Clear();
                    }

                    z1 = xInt;

                    // Nine bits means the start bit and eight data bits have been seen. The stop
                    // bit sits below midSig like the idle line, so no rising crossing will add it,
                    // and it is appended here with width BITSIZE.
                    if (bitsV.Count == numBits - 1)
                    {
                        bitsV.Add(1);
                        bitsX.Add(t2);
                        bitsW.Add(BITSIZE);

                        int ans = 0;
                        int sk;
                        int d = 0;
                        // When flagEndBit is set, bitsV[0] is the start bit, so packing starts at
                        // index 1 and bit k of the byte comes from bitsV[1 + k].
                        if (flagEndBit)
                            d++;

                        for (int k = 0; k < 8; k++)
                        {
                            sk = (int)bitsV[d++];
                            ans |= (sk << (k));
                        }
                        bytes.Add(ans);
                        flagEndBit = false;
                    }
                    else if (newWindow > ENDBIT)
                    {
                        // t2 = 0 stops the next rising crossing from filling this long gap with 1
                        // bits.
                        flagHitMin = false;
                        flagHitMax = false;
                        t2 = 0;
                    }
                }

                if (y2 < yInt)
                {
                    if (!flagStartDown)
                    {
                        // On the first rising sample of a run, x1 takes the previous sample's
                        // position, the bottom of the trough, which becomes the pulse's first
                        // corner.
                        x1 = x2;
                        int y10 = y2;
                        flagStartDown = true;
                        flagStartUp = false;

                        if (y10 < midSig)
                        {
                            flagHitMax = false;
                            flagHitMin = false;
                        }
                    }
                    y1 = xInt;

                    // Upward crossing of midSig; flagHitMin blocks repeats until a trough below
                    // midSig clears it.
                    if ((yInt > midSig) && !flagHitMin)
                    {
                        if (t2 > 0)
                        {

                            // The time below midSig since the last downward crossing t2 becomes 1
                            // bits. With t2 1000, xInt 1600 and BITSIZE 200, count is 3, and three
                            // bits of width 200 start at 1000, 1200 and 1400.
                            int count = ((xInt - t2)) / BITSIZE;
                            int z2 = (xInt - t2) / count;

                            for (int i = 0; i < count; i++)
                            {
                                bitsV.Add(1);
                                bitsX.Add(t2);
                                bitsW.Add(z2);
                                t2 += z2;
                            }
                        }

                        // A byte ending in 1 bits runs on through its stop bit and the idle gap,
                        // so it can pass numBits here. A byte already packed at the gap has
                        // flagEndBit cleared and is not packed again.
                        if (bitsV.Count >= numBits && flagEndBit)
                        {
                            int ans = 0;
                            int sk;
                            int d = 0;
                            if (flagEndBit)
                                d++;
                            for (int k = 0; k < 8; k++)
                            {
                                sk = (int)bitsV[d++];
                                ans |= (sk << k);
                            }
                                
                            
                            bytes.Add(ans);

                            bitsV.Clear();
                            bitsX.Clear();
                            bitsW.Clear();

                            flagEndBit = false;
                        }

                        // A rise with no frame open is a start bit. The lists are cleared so that
                        // bitsV[0] will be this start bit's 0, added at the coming downward
                        // crossing.
                        if (!flagEndBit)
                        {
                            flagEndBit = true;
                            bitsV.Clear();
                            bitsW.Clear();
                            bitsX.Clear();
                        }

                        // The first two corners are the trough at baseline level, then the
                        // crossing at midSig.
                        parray[0] = x1; carray[0] = noSig;
                        z1 = xInt;
                        flagHitMin = true;
                        parray[1] = xInt; carray[1] = midSig;

                    }
                }
                else if (y2 > yInt)
                {
                    if (!flagStartUp)
                    {

                        // On the first falling sample of a run, y1 takes the previous sample's
                        // position, the top of the peak. It is used as the third corner and as the
                        // start position of the 0 bits.
                        y1 = x2;
                        flagStartDown = false;
                        flagStartUp = true;

                        if (yInt > midSig)
                        {
                            flagHitMax = false;
                        }
                    }
                    x1 = xInt;


                    // Downward crossing of midSig after an upward one; flagHitMax keeps this to
                    // once per pulse.
                    if ((yInt < midSig) & flagHitMin && !flagHitMax)
                    {
                        flagHitMax = true;

                        parray[2] = y1;                                 // start down
                        carray[2] = midSig;

                        parray[3] = xInt;                                 // start up
                        carray[3] = noSig;


                        // stepWidth runs from the trough before the rise to this crossing.
                        int stepWidth = xInt - parray[0];

                        // Pulses of 120 or less add no bits and no corners; they only move t2 and
                        // z1.
                        if (stepWidth > 120)
                        {
                            if ((!newByte) && (bytes.Count == 0) && (bitsV.Count == 0))
                            {
                                if (stepWidth > 330)
                                    BITSIZE = 333;
                                else if (stepWidth > 180)
                                    BITSIZE = 200;
                                else
                                    BITSIZE = 125;
                            }
                            // Each whole BITSIZE in the pulse is a 0 bit, so stepWidth 410 with
                            // BITSIZE 200 gives 2. Each entry records the full stepWidth as its
                            // width, and positions advance by stepWidth.
                            int repeat = (stepWidth) / BITSIZE;

                            int yk = y1;
                            for (int i = 0; i < repeat; i++)
                            {
                                bitsV.Add(0);
                                bitsX.Add(yk);
                                bitsW.Add(stepWidth);
                                yk += stepWidth;
                            }

                            for (int i = 0; i < 4; i++)
                            {
                                bx.Add(parray[i]);
                                by.Add(carray[i]);


                            }
                        }
                        else  // end of bit pattern found
                        {
                            t2 = xInt;
                        }

                        // t2 starts the next stretch of 1 bits, and z1 restarts the gap timer at
                        // this crossing.
                        t2 = xInt;
                        z1 = xInt;
                    }
                }

                // The current sample becomes the previous one for the next comparison.
                x2 = xInt;
                y2 = yInt;
                index++;

            }
        }
    }
}
