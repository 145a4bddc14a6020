/*
 * A plain list of programmer info objects that adds no behavior of its own.
 */
using System.Collections.Generic;

namespace ALNORIA.Communication
{
    public class ALNORIAProgrammerInfoCollection : List<ALNORIAProgrammerInfo>
    {
        public ALNORIAProgrammerInfoCollection() : base()
        {
        }
    }
}
