/*
 * Keeps a running minimum, maximum and average of numbers plus how many were taken, updated one
 * value at a time without storing the values themselves.
 */
namespace JaldeMex.SutContracts {
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class MinMaxAvgNou {
        [DataMember]
        public double Min { get; set; }

        [DataMember]
        public double Max { get; set; }

        [DataMember]
        public double Avg { get; set; }

        [DataMember]
        public long NumberOfUpdates { get; set; }

        public MinMaxAvgNou() {
        }

        public MinMaxAvgNou(double value) {
            this.TakeNewValue(value);
        }

        public void TakeNewValue(double value) {
            // A count of 0 marks an empty instance, as left by the parameterless constructor. The
            // first value seeds all three statistics so that Min and Max do not keep their default
            // of 0.
            if (this.NumberOfUpdates == 0) {
                this.Min = value;
                this.Max = value;
                this.Avg = value;
                this.NumberOfUpdates = 1;
                return;
            }

            if (value > this.Max) {
                this.Max = value;
            }

            if (value < this.Min) {
                this.Min = value;
            }

            // Calculation of average:
            this.Avg = (this.Avg * this.NumberOfUpdates + value) / (this.NumberOfUpdates + 1);
            // The count is raised only after the average, since the formula above needs the old
            // count.
            ++this.NumberOfUpdates;
        }
    }
}
