// Stand-in for RTG Settings: the base of RTG's serializable settings classes.
using System;

namespace RTG
{
    [Serializable]
    public abstract class Settings { }
}
