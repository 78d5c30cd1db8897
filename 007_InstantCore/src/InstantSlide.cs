/*
 * Builds a slide from a generic media item's options and renders it as a script object fragment.
 * The media constructor reads duration in seconds and stores it in milliseconds, then reads the
 * delay, an optional caption spot, the effect and the transition. The nested InstantSpot holds
 * caption text that has been escaped for HTML and JSON, along with its alignment and position.
 * ToString writes the caption values in lower case, and writes the effect and transition as the
 * camel-case names returned by GetEffect and GetTransition.
 */
using InstantCore.Managers;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Globalization;

namespace InstantCore
{
	public class InstantSlide : InstantMedia
	{
		/// <summary>
		/// Milliseconds; the parameterless constructor keeps this 2000 default.
		/// </summary>
		public int Duration { get; set; } = 2000;

		public class InstantSpot
		{
			public InstantSpot()
			{

			}

			public InstantSpot(string text, string textAlignment, string textPosition)
			{
				var encodedText = JsonConvert.ToString(text, '"', StringEscapeHandling.EscapeHtml);
				text = encodedText.Substring(1, encodedText.Length - 2);
				textAlignment = textAlignment.Replace("\"", "\\\"");
				textPosition = textPosition.Replace("\"", "\\\"");
				if (!string.IsNullOrEmpty(text))
					Text = text;
				SpotAlignment align;
				// Matching ignores case, and an unknown name leaves the default. Alignment falls
				// back to Left, and Position falls back to Top, the first enum member.
				if (Enum.TryParse(textAlignment, true, out align))
					Alignment = align;
				SpotPosition pos;
				if (Enum.TryParse(textPosition, true, out pos))
					Position = pos;
			}

			public string Text { get; set; }

			/// <summary>
			/// Json.NET serializes this through the attribute even though the getter is private.
			/// Other code reads it through GetAlignment.
			/// </summary>
			[JsonProperty]
			public SpotAlignment Alignment { private get; set; } = SpotAlignment.Left;

			[JsonProperty]
			public SpotPosition Position { private get; set; }

			public string GetAlignment()
			{
				return Alignment.ToString().ToLower();
			}

			public string GetPosition()
			{
				return Position.ToString().ToLower();
			}

			public enum SpotAlignment
			{
				Left,
				Center,
				Right
			}

			public enum SpotPosition
			{
				Top,
				Middle,
				Bottom
			}
		}

		public enum SlideEffect
		{
			Random,
			SlideLeft,
			SlideRight,
			SlideTop,
			SlideBottom,
			Kenburns,
			KenburnsUp,
			KenburnsDown,
			KenburnsLeft,
			KenburnsRight,
			KenburnsUpLeft,
			KenburnsUpRight,
			KenburnsDownLeft,
			KenburnsDownRight
		}

		public enum SlideTransition
		{
			Fade,
			SlideLeft,
			SlideRight,
			SlideUp,
			SlideDown,
			ZoomIn,
			ZoomOut,
			SwirlLeft,
			SwirlRight,
			Burn,
			Blur,
			Flash
		}

		public InstantSlide()
		{

		}

		public InstantSlide ( InstantMedia media )
			: base ( media )
		{
			Type = MediaType.Image;

			var options = media.Options;

			// InstantError.Throw is followed by a null dereference of options. It is only safe to
			// continue here if that call throws.
			if ( options == null )
				InstantError.Throw ( "WRONG_MEDIA_FOR_SLIDE", new Exception ( "Media options are null" ) );

			var duration = options.GetValue ( "duration" );
			if ( duration == null )
				InstantError.Throw ( "WRONG_MEDIA_FOR_SLIDE", new Exception ( "Slide duration not provided" ) );

			// The value is in seconds and is parsed with a dot separator. For example, "2.5" gives
			// 2500.
			Duration = (int)( double.Parse ( duration.ToString (), CultureInfo.InvariantCulture ) * 1000 );

			var delay = options.GetValue ( "delay" );
			if ( delay != null )
				Delay = delay;
			else
				Delay = Duration;

			if ( options.ContainsKey ( "spot" ) )
			{
				var spot = options.GetValue ( "spot" );
				if ( spot != null )
				{
					var textAlign = options.GetValue ( "textalign" );
					if ( textAlign == null )
						textAlign = InstantSpot.SpotAlignment.Left;

					var textPos = options.GetValue ( "textposition" );
					if ( textPos == null )
						textPos = InstantSpot.SpotPosition.Top;

					// A spot whose text is empty leaves Spot null, so ToString writes empty
					// caption fields.
					if ( !string.IsNullOrEmpty ( spot.ToString () ) )
					{
						Spot = new InstantSpot ( spot.ToString (), textAlign.ToString (), textPos.ToString () );
					}
				}
			}

			var effect = options.GetValue ( "effect" );
			if ( effect != null )
			{
				// Enum.Parse ignores case but throws on a name that is not defined. The same holds
				// for transition below.
				Effect = (SlideEffect)Enum.Parse ( typeof ( SlideEffect ), effect.ToString (), true );
			}

			var transition = options.GetValue ( "transition" );
			if ( transition != null )
			{
				Transition = (SlideTransition)Enum.Parse ( typeof ( SlideTransition ), transition.ToString (), true );
			}

			// safety
			if ( this.Duration <= this.Delay ) {
				// Duration must exceed Delay. For example, a duration of 2.5 with no delay gives
				// Delay 2500 and Duration 4000.
				this.Duration = this.Delay + 1500;
			}
		}

		public int Delay { get; set; }

		[JsonProperty]
		public SlideEffect Effect { private get; set; }

		[JsonProperty]
		public SlideTransition Transition { private get; set; } = SlideTransition.Fade;

		public InstantSpot Spot { get; set; }

		/// <summary>
		/// The new modifier hides object.ToString, so the call resolves statically. Calls made
		/// through an InstantMedia or object reference do not reach this method.
		/// </summary>
		public new string ToString()
		{
            var url = "";
            bool isLocal = true;
            if (!String.IsNullOrEmpty(LocalUrl))
            {
                // A local path is used only if the file exists on disk; otherwise HyperLink is
                // used.
                if (!File.Exists(LocalUrl))
                {
                    isLocal = false;
                }
            }
            else
            {
                isLocal = false;
            }

            if(isLocal)
            {
                url = LocalUrl;
            }else
            {
                url = HyperLink;
            }
			// The output starts with a line break and ends with a comma, forming one list element.
			// A null Spot concatenates as empty strings, and transitionDuration is fixed at 2500.
			return "\n\r{ src: " + JsonConvert.ToString(url ?? "", '"', StringEscapeHandling.EscapeHtml) + " , delay: " + Delay + ",  transition: \"" + GetTransition () +
				"\", animation: \"" + GetEffect () +
				"\", animationDuration:" + Duration +
				", text: \"" + Spot?.Text +
				"\", textalign: \"" + Spot?.GetAlignment () +
				"\", textposition: \"" + Spot?.GetPosition () + "\", transitionDuration: " + 2500 + " },";
		}

		public string GetEffect ()
		{
			switch ( Effect )
			{
				case SlideEffect.SlideLeft:
					{
						return "slideLeft";
					}
				case SlideEffect.SlideRight:
					{
						return "slideRight";
					}
				case SlideEffect.SlideTop:
					{
						return "slideTop";
					}
				case SlideEffect.SlideBottom:
					{
						return "slideBottom";
					}
				case SlideEffect.Kenburns:
					{
						return "kenburns";
					}
				case SlideEffect.KenburnsUp:
					{
						return "kenburnsUp";
					}
				case SlideEffect.KenburnsDown:
					{
						return "kenburnsDown";
					}
				case SlideEffect.KenburnsLeft:
					{
						return "kenburnsLeft";
					}
				case SlideEffect.KenburnsRight:
					{
						return "kenburnsRight";
					}
				case SlideEffect.KenburnsUpLeft:
					{
						return "kenburnsUpLeft";
					}
				case SlideEffect.KenburnsUpRight:
					{
						return "kenburnsUpRight";
					}
				case SlideEffect.KenburnsDownLeft:
					{
						return "kenburnsDownLeft";
					}
				case SlideEffect.KenburnsDownRight:
					{
						return "kenburnsDownRight";
					}
				// Covers Random as well as any value outside the enum.
				default:
					return "random";
			}
		}

		public string GetTransition ()
		{
			switch ( Transition )
			{
				case SlideTransition.Fade:
					{
						return "fade";
					}
				case SlideTransition.SlideLeft:
					{
						return "slideLeft";
					}
				case SlideTransition.SlideRight:
					{
						return "slideRight";
					}
				case SlideTransition.SlideUp:
					{
						return "slideUp";
					}
				case SlideTransition.SlideDown:
					{
						return "slideDown";
					}
				case SlideTransition.ZoomIn:
					{
						return "zoomIn";
					}
				case SlideTransition.ZoomOut:
					{
						return "zoomOut";
					}
				case SlideTransition.SwirlLeft:
					{
						return "swirlLeft";
					}
				case SlideTransition.SwirlRight:
					{
						return "swirlRight";
					}
				case SlideTransition.Burn:
					{
						return "burn";
					}
				case SlideTransition.Blur:
					{
						return "blur";
					}
				case SlideTransition.Flash:
					{
						return "flash";
					}
			}
			// Reached only by values outside the enum, since every member has a case.
			return "fade";
		}
	}
}
