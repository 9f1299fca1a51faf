using System.Timers;
using System.Windows.Forms;
using Symerix.PlcControls;
using LandaDex;

namespace MegatuneII.Library
{
    public class MsDatabase
    {
        /// <summary>
        /// Holds only static conversions, so it is never instantiated.
        /// </summary>
        private MsDatabase() { }


        /// <summary>
        /// Omvandla EGO sensor värde till lambda 
        /// </summary>
        /// <param name="aValue"></param>
        /// <returns></returns>
        public static double Ego(double aValue)
        {
            
            double v=aValue;
            // Any other controller type returns 0.
            double ret=0;

            switch (Program.formMain.ApplSetting.Controller)
            {

                case ControllerTypes.MegasquirtBG:
                case ControllerTypes.MS2Extra:
                    // The raw value is AFR × 10, so 147 gives AFR 14.7, lambda 1.0.
                    ret = v * 0.1;
                    if (Program.formMain.ApplSetting.EgoDisplay == AfrDisplay.Lambda)
                        ret = ret / 14.7;
                     break;

                case ControllerTypes.VEMS:
                    if (v > 211)
                        ret = ((v + 47.5) / 16)/14.7;
                    else
                        ret = (v + 306) / 470;
                    if (Program.formMain.ApplSetting.EgoDisplay == AfrDisplay.AFR)
                        ret = ret * 14.7;
                    break;
            }


            return ret;
        }
        /// <summary>
        /// Konvertera sensorvärde för temperatur till gradtal (eller Fahrenheit) 
        /// </summary>
        ///<param name="aValue">Sensorvärdet i bits</param>
        /// <returns></returns>
        public static double Temperature(double aValue)
        {

            double v = aValue;
            double ret = 0;

            switch(Program.formMain.ApplSetting.Controller)
            {

            case ControllerTypes.MegasquirtBG:
            case ControllerTypes.MS2Extra:

            if (Program.formMain.ApplSetting.TemperatureDisplay == TempDisplay.Celcius)
            {
                // The raw value is in tenths of °F, so (v − 320) / 18 gives Celsius. Example: 1000
                // gives 37.8 °C.
                ret = (v - 320) * 0.05555;
            }
            else
            {
                // Tenths of °F to °F: 1000 gives 100 °F.
                ret = v / 10;

                }
            break;

            case ControllerTypes.VEMS:
                if (Program.formMain.ApplSetting.TemperatureDisplay == TempDisplay.Celcius)
                {
                    ret = v - 100;
                }
                else
                {
                    ret = 1.8*v - 148.0;
                    
                }
            break;
            }

            return ret;
        }
        /// <summary>
        /// Beräkna förbrukningen
        /// </summary>
        /// <param name="rpm">Motorvarvtal</param>
        /// <param name="pulseWidth">Insprutningens pulsbredd i ms</param>
        /// <param name="roadSpeed">Hastighet om bilen rör sig</param>
        /// <returns></returns>
        public static double FuelConsumption(int rpm, double pulseWidth, double roadSpeed)
        {
            int cylinders=Program.formMain.ApplSetting.NumOfCylinders;
            int inj=Program.formMain.ApplSetting.InjectorCC;
            double deadTime = 0.1;
            int divider=Program.formMain.ApplSetting.DividerOrAlternating;


            double ri, rh, ret;
           

            // Injections per minute are rpm × cylinders / (divider × 2), each flowing (pulse width
            // − 0.1 ms dead time) / 60000 of an injector's cc/min rating. Example: 3000 rpm, 4
            // cylinders, divider 1, 5.1 ms, 200 cc gives 100 cc/min, i.e. 6 l/h.
            double flow = rpm * (cylinders / (divider*2.0))*((pulseWidth - deadTime) / 60000.0)*inj;
            ri = (flow * 60);
            rh = ri / 1000;
            // At 6 l/h and 60 km/h this gives 10 l/100 km. A roadSpeed of 0 divides a double by
            // zero, giving Infinity or NaN rather than an exception.
            ret = rh * 100 / roadSpeed;
            
            return ret;
            
        }

        /// <summary>
        /// Notera att aPbar.Maximum och Minimum MÅSTE ställas in innan denna funktion anropas.
        /// </summary>
        /// <param name="aPbar"></param>
        /// <param name="aDisplay"></param>
        public static void SetMaxMinP(PlcProgressBar aPbar, AfrDisplay aDisplay)
        {
            // Because of these settings after the first, we could end up undefined
            // if the other if statement below the last one is false.
            if (aDisplay==AfrDisplay.AFR)
            {
                aPbar.Maximum = 18;
                aPbar.Minimum = 11;
            }
            if (aDisplay == AfrDisplay.Lambda)
            {
                // Minimum is set first so that, coming from the AFR range 11–18, Minimum never
                // exceeds Maximum in between.
                aPbar.Minimum = 0.8;
                aPbar.Maximum = 1.2;
            }
        }

        /// <summary>
        /// Notera att aPbar.Maximum och Minimum MÅSTE ställas in innan denna funktion anropas.
        /// </summary>
        /// <param name="aPbar"></param>
        /// <param name="aDisplay"></param>
        public static void SetMaxMinP(PlcProgressBar aPbar, TempDisplay aDisplay)
        {
            // Because of these settings afte the first, we could end up undefined
            // if the other if statement below the last one is false.
            if (aDisplay == TempDisplay.Celcius)
            {
                aPbar.Minimum = 10;
                aPbar.Maximum = 120;
            }
            if (aDisplay == TempDisplay.Fahrenheit)
            {
                // Maximum is set first so that, coming from the Celsius range 10–120, Minimum
                // never exceeds Maximum in between.
                aPbar.Maximum = 220;
                aPbar.Minimum = 100;
            }
        }

       
    }

   
}
