using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Helpers
{
	// You exclude the 'Extension' suffix when using in Xaml markup
	[ContentProperty("ImageFileName")]
	public class ImageFileExtension : IMarkupExtension
	{
		string imageFileName;
		public string ImageFileName
		{
			set
			{
				// On UWP, "logo" becomes "Assets/Images/logo.png". A name containing ".jpg" gets
				// only the folder prefix. Other platforms use the name unchanged.
				if (Device.RuntimePlatform == Device.UWP)       // Universal WIndows Phone really needs the full name
				{
					if (value.Contains(".jpg"))
						imageFileName = "Assets/Images/" + value;
					else
						imageFileName = "Assets/Images/" + value + ".png";
				}
				else
					imageFileName = value;
			}
		}

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			var returnVal = new FileImageSource()
			{
				File = imageFileName
			};

			return returnVal;
		}

		/// <summary>
		/// For the C# code - load an image directly using the standard image extension return to get the 
		/// image source.
		/// </summary>
		public static ImageSource GetOne(string filename)
		{
			var ife = new ImageFileExtension();
			ife.ImageFileName = filename;
			// ProvideValue ignores the service provider, so null is accepted.
			return (ImageSource) ife.ProvideValue(null);
		}

	}
}
