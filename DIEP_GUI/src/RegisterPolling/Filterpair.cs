/*
 * A mutable pair of integers, MSB and LSB, set together by the constructor.
 */
namespace DIEP_GUI.RegisterPolling {
    public class Filterpair {
        public Filterpair(int msb, int lsb) {
            this.MSB = msb;
            this.LSB = lsb;
        }

        public int MSB { get; set; }
        public int LSB { get; set; }
    }

}
