/*
 * Supplies a fixed set of example tour URLs for construction projects. Each entry points to a
 * details page on the same tour site and differs only in its numeric id query parameter. The array
 * stays private, and callers get the entries only as a list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UcHoloplayer{
    internal class ExampleHoloLists {
         public ExampleHoloLists() {
         }

        /// <summary>
        /// A new array with 30 entries is built on each call, so no caller shares or changes the
        /// storage another caller sees.
        /// </summary>
        private static string[] constructionHolos () {
            string[] res =
                {
                "https://tours.sample-site.example/explore?page=details&id=4699762460721152",
                 "https://tours.sample-site.example/explore?page=details&id=5638832363929600",
                 "https://tours.sample-site.example/explore?page=details&id=6120601798311936",
                 "https://tours.sample-site.example/explore?page=details&id=5321383479345152",
                 "https://tours.sample-site.example/explore?page=details&id=4895776379502592",
                 "https://tours.sample-site.example/explore?page=details&id=5850744104157184",
                 "https://tours.sample-site.example/explore?page=details&id=4578716860547072",
                 "https://tours.sample-site.example/explore?page=details&id=5609552699457536",
                 "https://tours.sample-site.example/explore?page=details&id=6468935390068736",
                 "https://tours.sample-site.example/explore?page=details&id=5103344901160960",
                 "https://tours.sample-site.example/explore?page=details&id=6247171196190720",
                 "https://tours.sample-site.example/explore?page=details&id=6461060567531520",
                 "https://tours.sample-site.example/explore?page=details&id=4664776126889984",
                 "https://tours.sample-site.example/explore?page=details&id=5664552574255104",
                 "https://tours.sample-site.example/explore?page=details&id=6160688774905856",
                 "https://tours.sample-site.example/explore?page=details&id=5084490095394816",
                 "https://tours.sample-site.example/explore?page=details&id=4621287485865984",
                 "https://tours.sample-site.example/explore?page=details&id=5850891240341504",
                 "https://tours.sample-site.example/explore?page=details&id=5406221733462016",
                 "https://tours.sample-site.example/explore?page=details&id=5476900436705280",
                 "https://tours.sample-site.example/explore?page=details&id=4813258330472448",
                 "https://tours.sample-site.example/explore?page=details&id=4594344384266240",
                 "https://tours.sample-site.example/explore?page=details&id=5407910645465088",
                 "https://tours.sample-site.example/explore?page=details&id=6101029917556736",
                 "https://tours.sample-site.example/explore?page=details&id=5672200048738304",
                 "https://tours.sample-site.example/explore?page=details&id=6224735075565568",
                 "https://tours.sample-site.example/explore?page=details&id=5724476243181568",
                 "https://tours.sample-site.example/explore?page=details&id=5906284456968192",
                 "https://tours.sample-site.example/explore?page=details&id=5634117546803200",
                 "https://tours.sample-site.example/explore?page=details&id=5745332906360832"
            };
            // The order is fixed as written, so callers can rely on the same positions every time.
            return res;
        }

        /// <summary>
        /// ToList copies the array into a new List on each call, keeping the order. A caller can
        /// add, remove or reorder its list without changing later results.
        /// </summary>
        public static List<string> getContructionExamples() {
            return constructionHolos().ToList<string>();
        }
    }
}
