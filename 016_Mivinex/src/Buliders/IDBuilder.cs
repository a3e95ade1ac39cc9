/*
 * Hands out int and long IDs made of a persisted seed and an in-memory counter. The seed is stored
 * in a Configuration under a caller-supplied key as digits 0 to 8 and read as base 9. NewSeed
 * loads it, adds one, checks it, writes it back and caches it. Each ID is the seed, a literal 9,
 * then the counter, so the first 9 marks where the seed ends. Overflow of the target type claims a
 * new seed and restarts the counter.
 */
using System;
using Mivinex.Configuring;
using System.Text.RegularExpressions;
using Fenrora.Core.Math;
using Mivinex.DateTimes;
namespace Mivinex.Buliders
{
    public class IDBuilder
    {
        private Configuration _Configuration;
        private string _SeedParamKey;
        private string _Seed;
        private int _Increment;
        public IDBuilder(Configuration configuration, string seedParamKey)
        {
            _Configuration = configuration;
            _SeedParamKey = seedParamKey;
        }


        private void Check(string seed)
        {
            // An empty stored value fails the pattern and throws, so the key must already hold a
            // seed before the first ID is requested.
            if (!Regex.IsMatch(seed, @"^[0-8]+$"))
            {
                throw new Exception("There was an error with the Seed format ");
            }

        }

        protected string LoadSeed()
        {
            var seed = _Configuration[_SeedParamKey];
            Check(seed);
            return seed;
        }

        protected void SaveSeed(string seed)
        {
            Check(seed);
            _Configuration[_SeedParamKey] = seed;
        }

        public void NewSeed()
        {
            var currentSeed = LoadSeed();
            // Base 9 keeps the incremented seed within digits 0 to 8: "18" is 17, plus one is 18,
            // written back as "20".
            IntegerNumber id = new IntegerNumber(currentSeed, 9);
            currentSeed = (id+1).ToString();
            SaveSeed(currentSeed);
            _Seed = currentSeed;
        }

        public string CurrentSeed
        {
            get
            {
                // The first read claims a new seed from the configuration, so each builder
                // instance advances the stored seed once before its first ID.
                if (_Seed == null)
                {
                    NewSeed();

                }
                return _Seed;
            }
        }

        public int CurrentIncrement
        {
            get { return _Increment; }
        }



        public void NewIncrement()
        {
            _Increment++;
        }

        public void Reset()
        {
            NewSeed();
            _Increment = 0;
        }

        public int GetInt32NewID()
        {
            NewIncrement();
            // The counter was just incremented, so the first ID after a reset uses 1: seed "20"
            // gives "2091".
            var idString = CurrentSeed + "9" + CurrentIncrement;
            uint id;

            // When the value no longer fits in Int32, a new seed is taken and the counter restarts
            // at 0. A digit string above UInt32 range also takes a new seed.
            if (!uint.TryParse(idString, out id) || id>int.MaxValue)
            {
                Reset();
                return GetInt32NewID();
            }

            return Convert.ToInt32(id);
        }
        public long GetInt64NewID()
        {
            NewIncrement();
            var idString = CurrentSeed + "9" + CurrentIncrement;
            // Unlike the Int32 path, a string beyond UInt64 range throws here rather than taking a
            // new seed.
            ulong id = Convert.ToUInt64(idString);

            if (id > long.MaxValue)
            {
                Reset();
                return GetInt64NewID();
            }

            return Convert.ToInt64(id);
        }
    }
}
