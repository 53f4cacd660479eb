/*
 * Plain value struct of two integer volumes, music and effects, and a letterbox flag.
 */
using System;

namespace LittleAcornsXNA
{
    public struct SSavedSettings
    {
        public Int32 iMusicVolume;
        public Int32 iFXVolume;
        public Boolean bLetterboxed;
    }
}
