// Stands in for the host search library's Element: the periodic table, for formula masses,
// isotope numbers and implicit hydrogens. Masses are those of the most abundant isotope
// (for radioactive elements the usual reference isotope); valences are the usual ones.
using System.Collections.Generic;

namespace Pritelio.Metabolomics.Search
{
    public class Element
    {
        private static readonly Dictionary<string, Element> BySymbol = new Dictionary<string, Element>();

        static Element()
        {
            var table = new (string Symbol, int MassNumber, double Mass, int Valence)[]
            {
                ("H", 1, 1.00782503207, 1),
                ("D", 2, 2.01410177812, 1),
                ("T", 3, 3.0160492779, 1),
                ("He", 4, 4.00260325413, 0),
                ("Li", 7, 7.0160034366, 1),
                ("Be", 9, 9.012183065, 2),
                ("B", 11, 11.00930536, 3),
                ("C", 12, 12.0, 4),
                ("N", 14, 14.0030740048, 3),
                ("O", 16, 15.99491461956, 2),
                ("F", 19, 18.99840316, 1),
                ("Ne", 20, 19.9924401762, 0),
                ("Na", 23, 22.9897692809, 1),
                ("Mg", 24, 23.985041697, 2),
                ("Al", 27, 26.98153853, 3),
                ("Si", 28, 27.97692653465, 4),
                ("P", 31, 30.97376163, 3),
                ("S", 32, 31.97207100, 2),
                ("Cl", 35, 34.96885268, 1),
                ("Ar", 40, 39.9623831237, 0),
                ("K", 39, 38.96370668, 1),
                ("Ca", 40, 39.962590863, 2),
                ("Sc", 45, 44.95590828, 3),
                ("Ti", 48, 47.94794198, 4),
                ("V", 51, 50.94395704, 5),
                ("Cr", 52, 51.94050623, 3),
                ("Mn", 55, 54.93804391, 2),
                ("Fe", 56, 55.93493633, 2),
                ("Co", 59, 58.93319429, 2),
                ("Ni", 58, 57.93534241, 2),
                ("Cu", 63, 62.92959772, 2),
                ("Zn", 64, 63.92914201, 2),
                ("Ga", 69, 68.9255735, 3),
                ("Ge", 74, 73.921177761, 4),
                ("As", 75, 74.92159457, 3),
                ("Se", 80, 79.9165218, 2),
                ("Br", 79, 78.9183376, 1),
                ("Kr", 84, 83.9114977282, 0),
                ("Rb", 85, 84.9117897379, 1),
                ("Sr", 88, 87.9056125, 2),
                ("Y", 89, 88.9058403, 3),
                ("Zr", 90, 89.9046977, 4),
                ("Nb", 93, 92.906373, 5),
                ("Mo", 98, 97.90540482, 6),
                ("Tc", 98, 97.9072124, 7),
                ("Ru", 102, 101.9043441, 3),
                ("Rh", 103, 102.905498, 3),
                ("Pd", 106, 105.9034804, 2),
                ("Ag", 107, 106.9050916, 1),
                ("Cd", 114, 113.90336509, 2),
                ("In", 115, 114.903878776, 3),
                ("Sn", 120, 119.90220163, 4),
                ("Sb", 121, 120.903812, 3),
                ("Te", 130, 129.906222748, 2),
                ("I", 127, 126.9044719, 1),
                ("Xe", 132, 131.9041550856, 0),
                ("Cs", 133, 132.905451961, 1),
                ("Ba", 138, 137.905247, 2),
                ("La", 139, 138.9063563, 3),
                ("Ce", 140, 139.9054431, 3),
                ("Pr", 141, 140.9076576, 3),
                ("Nd", 142, 141.907729, 3),
                ("Pm", 145, 144.9127559, 3),
                ("Sm", 152, 151.9197397, 3),
                ("Eu", 153, 152.921238, 3),
                ("Gd", 158, 157.9241123, 3),
                ("Tb", 159, 158.9253547, 3),
                ("Dy", 164, 163.9291819, 3),
                ("Ho", 165, 164.9303288, 3),
                ("Er", 166, 165.9302995, 3),
                ("Tm", 169, 168.9342179, 3),
                ("Yb", 174, 173.9388664, 3),
                ("Lu", 175, 174.9407752, 3),
                ("Hf", 180, 179.946557, 4),
                ("Ta", 181, 180.9479958, 5),
                ("W", 184, 183.95093092, 6),
                ("Re", 187, 186.9557501, 7),
                ("Os", 192, 191.961477, 4),
                ("Ir", 193, 192.9629216, 3),
                ("Pt", 195, 194.9647917, 2),
                ("Au", 197, 196.96656879, 3),
                ("Hg", 202, 201.9706434, 2),
                ("Tl", 205, 204.9744278, 1),
                ("Pb", 208, 207.9766525, 2),
                ("Bi", 209, 208.9803991, 3),
                ("Po", 209, 208.9824308, 2),
                ("At", 210, 209.9871479, 1),
                ("Rn", 222, 222.0175782, 0),
                ("Fr", 223, 223.019736, 1),
                ("Ra", 226, 226.0254103, 2),
                ("Ac", 227, 227.0277523, 3),
                ("Th", 232, 232.0380558, 4),
                ("Pa", 231, 231.0358842, 5),
                ("U", 238, 238.0507884, 6),
                ("Np", 237, 237.0481736, 5),
                ("Pu", 244, 244.0642053, 4),
                ("Am", 243, 243.0613813, 3),
                ("Cm", 247, 247.0703541, 3),
                ("Bk", 247, 247.0703073, 3),
                ("Cf", 251, 251.0795886, 3),
                ("Es", 252, 252.08298, 3),
                ("Fm", 257, 257.0951061, 3),
                ("Md", 258, 258.0984315, 3),
                ("No", 259, 259.10103, 2),
                ("Lr", 262, 262.10961, 3),
                ("Rf", 267, 267.12179, 4),
                ("Db", 268, 268.12567, 5),
                ("Sg", 269, 269.12863, 6),
                ("Bh", 270, 270.13336, 7),
                ("Hs", 269, 269.13375, 8),
                ("Mt", 278, 278.15631, 3),
                ("Ds", 281, 281.16451, 2),
                ("Rg", 282, 282.16912, 1),
                ("Cn", 285, 285.17712, 2),
                ("Nh", 286, 286.18221, 1),
                ("Fl", 289, 289.19042, 2),
                ("Mc", 290, 290.19598, 1),
                ("Lv", 293, 293.20449, 2),
                ("Ts", 294, 294.21046, 1),
                ("Og", 294, 294.21392, 0),
            };
            foreach (var e in table)
            {
                BySymbol.Add(e.Symbol, new Element(e.Symbol, e.MassNumber, e.Mass, e.Valence));
            }
        }

        private Element(string symbol, int atomicMassNumber, double monoisotopicMass, int valence)
        {
            Symbol = symbol;
            AtomicMassNumber = atomicMassNumber;
            MonoisotopicMass = monoisotopicMass;
            Valence = valence;
        }

        public string Symbol { get; }

        /// <summary>Mass number of the most abundant (or, if radioactive, the reference) isotope.</summary>
        public int AtomicMassNumber { get; }

        /// <summary>Exact mass of that isotope in u.</summary>
        public double MonoisotopicMass { get; }

        /// <summary>The usual valence, used to add implicit hydrogens.</summary>
        public int Valence { get; }

        /// <summary>The element with that symbol (case-sensitive), or null where the symbol is no element.</summary>
        public static Element FromSymbol(string symbol)
        {
            return symbol != null && BySymbol.TryGetValue(symbol, out var element) ? element : null;
        }
    }
}
