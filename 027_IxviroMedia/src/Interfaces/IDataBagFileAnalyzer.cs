using System.Collections.Generic;
using System.Dynamic;

namespace Ixviro.Media.Interfaces
{
    /// <summary>
    /// I am an interface definition to get file information
    /// as disctionaries. Supposed to prepare a generic structure
    /// for different types of media files to get their properties
    /// </summary>
    public interface IDataBagFileAnalyzer
    {
        /// <summary>
        /// Gets the media file data dictionary containing
        /// information based on the analyzer
        /// </summary>
        IDictionary<string, dynamic> DataBag { get; }
    }
}
