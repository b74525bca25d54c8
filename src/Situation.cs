namespace TaldeVan {
    // What is in front, as Classifier recognised it. Key tells visits apart, Pool picks the
    // lines, App is the name the lines say.
    public sealed class Situation {
        public string Key;
        public string Pool;
        public string App;
        public bool Passive;
        public bool Silent;
    }
}
