/*
 * Declares the callback signatures: one with no arguments, one taking an int progress value, one
 * taking a message plus an int, and one taking a single string.
 */
using TeldeRel;
using TeldeRelAV;
using SoftPlugLocator;
using SoftPlugMib;
using Tamir.IPLib;

namespace LorroTo
{
    public delegate void delegateIhmChangeTree();
    public delegate void delegateIhmShowProgress(int p);
    public delegate void delegateIhmShowProgressPopup(string _msg, int _p);
    public delegate void delegateIhmShowStatus1(string s);
}
