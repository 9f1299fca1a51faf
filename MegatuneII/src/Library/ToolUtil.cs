/*
 * Puts a tag's value into an arithmetic expression, evaluates it with DataTable.Compute and rounds
 * the result. Any failure returns 0.
 */
using System.Data;

namespace MegatuneII.Library
{
  public class ToolUtil
  {
    public static double Evaluate( string aExpression, string aTag, double aTagValue,int aDecimals)
    {
      // Evaluates the given expression with the given tagName and TagValues
      try
      {
        string newExpr = aExpression.Replace( aTag, System.Convert.ToString( aTagValue ) );
        // Convert.ToString follows the current culture and may write 2.5 as "2,5". This replace
        // turns every comma into a point, so "x*2" with x=2.5 becomes "2.5*2" and gives 5.
        newExpr = newExpr.Replace( ',', '.' );
        object result = new DataTable().Compute( newExpr, null );
        double d = System.Convert.ToDouble( result );
        return System.Math.Round( d, aDecimals );
      }
      catch ( System.Exception )
      {
        return 0;
      }
    }
  }
}
