using System;

namespace  MELDARA.Common
{
    public class MathHelper
    {
        #region Polynomial Fit
        //*************************************************************************************
        //  Routine for curve fitting.
        //  Main routine loopPolyFit, subroutines invert the matrix
        //*************************************************************************************
        private const int MaxMatrixSize = 20;
        public const int DefaultMaxLoops = 30;

        private static bool isZero(double val)
        {
            if ((val >= 0.0 && val <= 4.9E-324) || (val < 0.0 && val >= -4.9E-324))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        //---------------------------------------------------------------------------------------
        private static void swapRows(double[,] matrix, int row1, int row2, int noCols)
        {
            double val;

            for (int i = 0; i < noCols; i++)
            {
                val = matrix[row1, i];
                matrix[row1, i] = matrix[row2, i];
                matrix[row2, i] = val;
            }
        }

        //----------------------------------------------------------------------------------------
        private static void subRows(double[,] matrix, double value, int row1, int row2, int noCols)
        {
            if (row1 != row2)
            {
                for (int i = 0; i < noCols; i++)
                {
                    matrix[row2, i] = matrix[row2, i] - matrix[row1, i] * value;
                }
            }
        }

        //-----------------------------------------------------------------------------------
        private static void divideRow(double[,] matrix, double value, int row, int noCols)
        {
            for (int i = 0; i < noCols; i++)
            {
                matrix[row, i] = matrix[row, i] / value;
            }
        }

        //-----------------------------------------------------------------------------------------
        /// <summary>
        /// This manually inverts the matrix
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="orderFit"></param>
        /// <returns></returns>
        private static bool invertMatrix(double[,] matrix, int orderFit)
        {
            double[,] carray = new double[matrix.GetLength(0), matrix.GetLength(1)];
            bool singularMatrix = false;

            //Initialize the identity matrix
            for (int idx = 0; idx < orderFit; idx++)
            {
                carray[idx, idx] = 1;
            }
            //Search for a non-zero element on column idx starting at row idx
            int trialRow = 0;
            for (int idx = 0; idx < orderFit; idx++)
            {
                trialRow = idx;
                while (trialRow < orderFit)
                {
                    if (isZero(matrix[trialRow, idx]))
                    {
                        trialRow++;
                        singularMatrix = (trialRow >= orderFit);
                    }
                    else
                    {
                        //once we have a pivot we make it 1 and make all
                        //other elements in that column into zero via subtraction
                        swapRows(matrix, idx, trialRow, orderFit);
                        swapRows(carray, idx, trialRow, orderFit);
                        divideRow(carray, matrix[idx, idx], idx, orderFit);
                        divideRow(matrix, matrix[idx, idx], idx, orderFit);
                        for (int idx2 = 0; idx2 < orderFit; idx2++)
                        {
                            subRows(carray, matrix[idx2, idx], idx, idx2, orderFit);
                            subRows(matrix, matrix[idx2, idx], idx, idx2, orderFit);
                        }
                        //Exit the trialRow loop
                        trialRow = 51;
                        singularMatrix = false;
                    }
                }
                if (singularMatrix==true)
                {
                //If matrix is singular (noninvertable) then exit the matrix
                    idx=orderFit;
                }
            }
            if (!singularMatrix) //inverse matrix is in the third matrix so set the original matrix
            {                    //to always equal the inverse
                for (int i = 0; i < matrix.GetLength(0); i++)
                {
                    for (int j = 0; j < matrix.GetLength(1); j++)
                    {
                        matrix[i, j] = carray[i, j];
                    }
                }
            }
            return (!singularMatrix);
        }

        //--------------------------------------------------------------------------------------
        /// <summary>
        /// Used to invert our square matrix which hold our current solution is stored as X0-Xerroris
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="noPts"></param>
        /// <param name="orderFit"></param>
        /// <param name="solution"></param>
        /// <returns></returns>
        //passes back the the solution for the size of the matrix(which should be orderfit)
        public static bool loopPolyFit(double[] x, double[] y, int noPts, int orderFit, double[] solution)
        {
            int j, k, i;
            bool invert;
            double[,] matrix = new double[MaxMatrixSize, MaxMatrixSize];
            double[] matrix2 = new double[MaxMatrixSize];

            //test how many polynomial coefficients we will fit;
            //the sum of the coefficients and the exponent is orderfit
            //maximum of 20x20 matrix
            //Solve the equation Elements[20,20]*X0-Xatit = Constants[20](0) Matrix[a]* Xn = Structure[a] = y[a] 
            
            //initialize the solution variables
            for (j = 0; j < solution.Length; j++)
            {
                solution[j] = 0;
            }

            matrix[0, 0] = noPts;                           //data points run from 1 to noPts
            for (j = 0; j < orderFit; j++)                  //fits orderfit points: build the x values
                for (k = 0; k < orderFit; k++)
                    if (!(j == 0 && k == 0))
                    {                           //matrix[0,0] describes the number of data points
                        for (i = 0; i < noPts; i++)         //matrix[0][0] is already equal to noPts so don't calc again
                        {   //fills in values of a[][] using x[] ^ i
                            matrix[j, k] += Math.Pow(x[i], j + k);
                        }
                    }
            for (j = 0; j < orderFit; j++)  //sets upper right side of a matrix
                for (k = 0; k < noPts; k++)
                    matrix2[j] += Math.Pow(x[k], j) * y[k];

            invert = invertMatrix(matrix, orderFit);           // //invert the matrix so we can solve the equation

            if (invert)
            {
                for (j = 0; j < orderFit; j++)                          //solves for the fit, if it's a singular matrix there is no solution
                {
                    for (k = 0; k < orderFit; k++)
                    {
                        solution[j] += matrix[j, k] * matrix2[k];       
                    }
                }
            }
            return invert;
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// this sets an xi value equal to the polynomial equatio
        /// i.e., y[0] = 0 + b1*x[0] + b2*x[0]^2 + b3x[0]^3 + b4x[0]^4, fit=4, p=x[0], returns y[0]
        /// </summary>
        /// <param name="coeff"></param>
        /// <param name="val"></param>
        /// <param name="fit"></param>
        /// <returns></returns>
        public static double solveEquation(double[] coeff, double val, int fit)
        {
            double returnvalue = 0;

            for (int i = fit; i >= 1; i--)          //coeff[0] during this loop is actually coeff[1]
            {
                returnvalue = val * (coeff[i] + returnvalue);
                //coefficient[0] is this value during the last iteration of the loop
            }
            returnvalue += coeff[0];
            return returnvalue;
        }
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// To minimize rounding error it begins with two sets of coefficients the size of the matrix (for x^order)
        /// Using the Polyfit to find the solution
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="maxLoops"></param>
        /// <param name="noPts"></param>
        /// <param name="orderFit"></param>
        /// <param name="solution"></param>
        /// <returns>Returns the polynomial fit coefficients and if it was able to calculate the coefficients</returns> 
        public  static bool polyFit(double[] x, double[] y, int maxLoops, int noPts, int orderFit, double[] solution)
        {
            double[] prevsol, currsol, origy;
            bool invert = false;    //says that we could invert the matrix
            double tempz, maxeval, prevrms;
            int outerloopindex = 1; //it will run maxloops times
            tempz = 0;

            currsol = new double[solution.Length];
            prevsol = new double[solution.Length];
            origy = new double[y.Length];
            Array.Copy(y, 0, origy, 0, y.Length);   //copies all the points of y

            invert = loopPolyFit(x, y, noPts, orderFit, solution);
            Array.Copy(solution, 0, currsol, 0, solution.Length);
            if (invert)
            {
                for (int i = 0; i < noPts; i++)
                {
                    y[i] = solveEquation(solution, x[i], (orderFit - 1)) - origy[i];
                }
            }
            maxeval = prevrms = 0;
            while (invert && outerloopindex <= maxLoops)
            {
                invert = loopPolyFit(x, y, noPts, orderFit, prevsol);  //passes the solution back in prevsol
                if (invert)
                {
                    for (int i = 0; i <= orderFit - 1; i++)  //rounoff error corrector
                    //do not change the index bounds, this version of loop clearly iterates from 0 to orderFit-1: do not use foreach notation here
                        prevsol[i] = solution[i] - prevsol[i];

                    maxeval = 0;
                    for (int i = 0; i < noPts; i++)   //for each point in the data set maxeval is obtained and determined, tests for convergence
                    {
                        tempz = solveEquation(prevsol, x[i], (orderFit - 1)) - origy[i];
                        if (Math.Abs(tempz) > maxeval)
                        {
                            maxeval = Math.Abs(tempz);
                        }
                    }
                    if (outerloopindex == 1)
                    {
                        prevrms = maxeval;
                    }
                    if (maxeval <= prevrms)
                    {                   //y[i] stores the error fit 
                        prevrms = maxeval;          //solution stores the initial solution minus the calculated correction: nominal solution is
                        Array.Copy(solution, 0, currsol, 0, solution.Length);       //solution = solution - prevsol = solution - (solution-prevsol)

                        Array.Copy(prevsol, 0, solution, 0, solution.Length);
                        for (int i = 0; i < noPts; i++)
                        {
                            y[i] = solveEquation(solution, x[i], (orderFit - 1)) - origy[i];
                        }

                        if (outerloopindex == maxLoops)
                        {
                            Array.Copy(solution, 0, currsol, 0, solution.Length);
                        }
                    }
                    else
                    {
                        outerloopindex = maxLoops;      
                    }
                }
                outerloopindex++;
            }
            Array.Copy(currsol, 0, solution, 0, solution.Length);
            maxeval = prevrms = 0;
            if (maxLoops > 0)
            {
                for (int i = 0; i < noPts; i++) //creates a correction factor for the constant term due to rounding error
                {
                    tempz = solveEquation(solution, x[i], (orderFit - 1)) - origy[i];
                    if (Math.Abs(tempz) > maxeval)
                    {
                        maxeval = Math.Abs(tempz);
                    }
                    prevrms += tempz;
                }
                if (Math.Abs(prevrms) <= maxeval)
                {
                    solution[0] = solution[0] - prevrms;
                }
                else
                {
                    solution[0] = solution[0] - (prevrms / noPts);
                }
            }
            Array.Copy(origy, 0, y, 0, y.Length);   //restores the caller's y values
            return invert;
        }
        #endregion
    }
}
