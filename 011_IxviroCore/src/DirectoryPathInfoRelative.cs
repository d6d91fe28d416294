/*
 * Describes a relative directory path. The constructor counts into UpperLevels the elements equal
 * to one marker string that come before the first element that is neither that marker nor a second
 * one. Resolution drops that many trailing elements from a base path and appends this path's
 * NormalizedPath, which normalization leaves as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace Ixviro.Core
{
	public class DirectoryPathInfoRelative : DirectoryPathInfo
	{
        public int UpperLevels { get; protected set; }
        internal DirectoryPathInfoRelative(string path) : base(path)
        {
			PathType = PathTypes.Relative;
            IsValid = true;
			bool hasLeft = false;
			// Both slash kinds split the path and empty entries are dropped, so doubled separators
			// add nothing and a null path gives zero levels.
			foreach (var element in (path ?? "" ).Split(new []{ '/' , '\\' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (element != Module.bc<string>(3019154351u) && element != Module.bd<string>(1125077957u))
				{
					hasLeft = true;
				}
				if (!hasLeft && element == Module.bc<string>(3019154351u))
				{
					++UpperLevels;
				}
			}
        }
	    protected override string GetResolvedPathInternal(string normalizedPath)
	    {
		    var elements = normalizedPath.Split(new[] {'/', '\\'}, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
		    var list = new List<string>();
			// At least one base element is kept: with 4 elements and UpperLevels 2 the first 2
			// stay; with UpperLevels 5, only the first.
			int count = Math.Max( 1 , elements.Length - UpperLevels);
		    for (int i = 0; i < count; i++)
		    {
			    list.Add(elements[i]);
		    }
		    return string.Join(Module.bf<string>(2014468216u) , list)+Module.bd<string>(807104028u)+NormalizedPath;
	    }
        protected override string GetNormalizedPathInternal(string path)
	    {
            return path;
	    }
	    public static readonly Regex ValidationRegex = new Regex( Module.bc<string>(4449722u) , RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
	}
}
