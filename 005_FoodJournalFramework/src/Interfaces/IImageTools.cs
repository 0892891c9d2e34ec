/*
 * Async resize from one image file into another, given a minimum dimension and a compression
 * factor.
 */
using System.Threading.Tasks;

using FoodJournal.Framework.Enums;

namespace FoodJournal.Framework.Interfaces
{
	public interface IImageTools
	{
		Task<bool> ResizeImage(string infilename, float mindimention, string outfilename, float compression);
	}
}
