/*
 * Holds the display texts for each game category. The constructor maps every Type value to a short
 * name, a primary title and a secondary title, and sets CurrentFilter to Latest. GetFilterFromType
 * looks up a type and also makes it the current filter, so reading a filter changes state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace PelvaNix.Bloxels.PlayAndShare
{
    public sealed class GameCategoryFilters
    {
        public GameCategoryFilter CurrentFilter {
            get;
            private set;
        }

        private readonly Dictionary<Type, GameCategoryFilter> _filters;

        public GameCategoryFilter GetFilterFromType(Type type)
        {
            // Every defined Type value has an entry, so Invalid, whose three strings are null,
            // comes back only for a value outside the enum, and CurrentFilter then stays
            // unchanged.
            var filter = GameCategoryFilter.Invalid;
            if (_filters.TryGetValue(type, out filter))
            {
                CurrentFilter = filter;
            }
            return filter;
        }

        /// <summary>
        /// classString names the class in the My Class title: null gives "My Class", while "Room 4"
        /// gives "Games From Room 4".
        /// </summary>
        public GameCategoryFilters(string classString = null)
        {
            _filters = new Dictionary<Type, GameCategoryFilter> {
                { Type.Latest, new GameCategoryFilter("New Games", "Newest Games", "Most Recent Additions")  },
                { Type.MyGames, new GameCategoryFilter("My Games", "My Games", "Games I Made")  },
                { Type.MyClass, new GameCategoryFilter("My Class", classString == null ? "My Class" : "Games From " + classString, "Jordan's Terrific Class")  },
                { Type.FeaturedGames, new GameCategoryFilter("Featured", "Featured Games", "Games Hand-Picked by GameWizard")  },
                { Type.TutorialGames, new GameCategoryFilter("Tutorials", "Tutorial Games", "Games to Give You Ideas")  },
                { Type.GamesByCategory, new GameCategoryFilter("By Subject", "Games By Subject", "Games about Math, Science and More")  },
                { Type.MyFavorites, new GameCategoryFilter("My Favorites", "My Favorite Games", "Games I've Marked as My Favs")  },
                { Type.GamesByEvent, new GameCategoryFilter("Events", "Games By Event", "Halloween, 4th of July, Flag Day!")  },
                { Type.MostPopular, new GameCategoryFilter("Most Popular", "Most Popular Games", "Ranked by Plays and Favorites")  },
                { Type.CustomSearch, new GameCategoryFilter("Custom Search", "Search For Game", "Find by Title, Coordinate or Tags")  }
            };

            CurrentFilter = _filters[Type.Latest];
        }

        /// <summary>
        /// The declaration order differs from the dictionary's insertion order; lookups go by key,
        /// so neither order matters to GetFilterFromType.
        /// </summary>
        public enum Type
        {
            FeaturedGames,
            Latest,
            MyGames,
            MyClass,
            TutorialGames,
            GamesByCategory,
            MyFavorites,
            GamesByEvent,
            MostPopular,
            CustomSearch
        }
    }

    public struct GameCategoryFilter
    {
        /// <summary>
        /// The not-found result of GetFilterFromType; all three texts are null.
        /// </summary>
        public static GameCategoryFilter Invalid = new GameCategoryFilter(null, null, null);

        public string shortName;
        public string primaryTitle;
        public string secondaryTitle;

        public GameCategoryFilter(string shortName, string primaryTitle, string secondaryTitle)
        {
            this.shortName = shortName;
            this.primaryTitle = primaryTitle;
            this.secondaryTitle = secondaryTitle;
        }
    }
}
