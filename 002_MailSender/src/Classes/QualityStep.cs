/*
 * Holds three settable numbers grouped as one step: an integer quality, a double factor and an
 * integer dim value.
 */
namespace MailSender.Classes
{
    public class QualityStep
    {
        public QualityStep(int quality, double factor, int dim)
        {
            this.QualityValue = quality;
            this.FactorValue = factor;
            this.DimValue = dim;
        }

        public int QualityValue { get; set; }
        public double FactorValue { get; set; }
        public int DimValue { get; set; }        
    }
}
