namespace DIEP_GUI.RegisterPolling {
    /// <summary>
    /// Holds a pair of integers stored as MSB and LSB; no range or ordering between them is
    /// enforced.
    /// </summary>
    public class Filterpair {
        public Filterpair(int v1, int v2) {
            this.MSB = v1;
            this.LSB = v2;
        }

        public int MSB { get; set; }
        public int LSB { get; set; }
    }

}
