/*
 * Supplies advertisement data and scatters ad placeholder entries into lists. GetAd picks one of
 * two fixed ads at random, and GetBannerAd returns the same banner on every call. The three
 * InsertAdPlaceholders overloads run one shared walk over a news, grade or module list and mark
 * each inserted entry with the sentinel id -2, so list consumers can tell placeholders from real
 * items. All randomness comes from one shared Random.
 */
using System;

namespace DRAROLIO.Jack.Mobile.Droid
{
    public static class AdsService
    {
        static readonly Random rnd = new Random();

        const int MIN_ITEMS_BETWEEN = 3;

        const double DISPLAY_PROBABILITY = 0.4;

        public static Ad GetAd()
        {
            // Next(0, 2) returns 0 or 1, giving each ad an even chance.
            var random = rnd.Next(0,2);

            return random == 0 ? new Ad { Description = "Prestigio y productividad para su institución.", PhotoUrl = "http://assets.school-suite.example/resources/publicidad/drarolio_motivacional_956_x_300.png", Url  = "http://www.school-suite.example" } : 
                new Ad { Description = "Los invitamos a descubrir nuestros nuevos diseños para entrega inmediata en la página de Facebook Atelier Luna.", PhotoUrl = "http://assets.school-suite.example/resources/publicidad/atelier_luna_956_x_300.png", Url = "https://www.facebook.com/pages/Atelier-Luna/100000000000" };
        }

        public static Ad GetBannerAd()
        {
            return new Ad { PhotoUrl = "http://assets.school-suite.example/resources/publicidad/drarolio_motivacional_640_x_100.png", Url = "http://www.school-suite.example" };
        }

        public static void InsertAdPlaceholders(PaginationService<News> newsService, int lastIndex)
        {
            // Visits positions lastIndex+3, +6 and so on, checked against the list's current
            // count, which grows with each insert, and leaves positions up to lastIndex untouched.
            // Example: with lastIndex 0 and ten items, position 3 is checked; if an ad goes there,
            // i moves to 4 and then 7, leaving three real items between ads.
            for (var i = lastIndex + MIN_ITEMS_BETWEEN; i < newsService.LoadedItems.Count; i+= MIN_ITEMS_BETWEEN)
            {
                if (rnd.NextDouble() <= DISPLAY_PROBABILITY)
                {
                    newsService.LoadedItems.Insert(i, new News { Id = -2 });
                    // Steps past the inserted placeholder so the spacing counts only real items.
                    i++;
                }
            }
        }

        public static void InsertAdPlaceholders(System.Collections.Generic.List<NotaAsignatura> notas, int lastIndex)
        {
            for (var i = lastIndex + MIN_ITEMS_BETWEEN; i < notas.Count; i += MIN_ITEMS_BETWEEN)
            {
                if (rnd.NextDouble() <= DISPLAY_PROBABILITY)
                {
                    notas.Insert(i, new NotaAsignatura { Id = "-2" });
                    i++;
                }
            }

        }

        public static void InsertAdPlaceholders(System.Collections.Generic.List<Modulo> modulos, int lastIndex)
        {
            for (var i = lastIndex + MIN_ITEMS_BETWEEN; i < modulos.Count; i += MIN_ITEMS_BETWEEN)
            {
                if (rnd.NextDouble() <= DISPLAY_PROBABILITY)
                {
                    modulos.Insert(i, new Modulo { mod_codigoP = "-2" });
                    i++;
                }
            }
        }
    }
}
