using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This stuff is here because <see cref="LeanTween"/> is slow when using curves and controlling many things (almost always slower than normal LeanTween functions).
/// This should not be needed anymore when https://github.com/dentedpixel/LeanTween/issues/512 or a newer version is available.
/// </summary>
public static class LeanTweenUtils
{
	/// <summary>
	/// Full-range form: maps normalized time t in [0, 1] to a value between start and end.
	/// </summary>
	public delegate float EasingFunction(float start, float end, float t);

	/// <summary>
	/// Normalized form: maps t in [0, 1] to an eased fraction, with 0 and 1 as the end points.
	/// </summary>
	public delegate float EasingFunction01(float t);

	public static readonly EasingFunction EaseLinear = LeanTween.linear;
	public static readonly EasingFunction EaseOutQuad = LeanTween.easeOutQuad;
	public static readonly EasingFunction EaseInQuad = LeanTween.easeInQuad;
	public static readonly EasingFunction EaseInOutQuad = LeanTween.easeInOutQuad;
	public static readonly EasingFunction EaseInCubic = LeanTween.easeInCubic;
	public static readonly EasingFunction EaseOutCubic = LeanTween.easeOutCubic;
	public static readonly EasingFunction EaseInOutCubic = LeanTween.easeInOutCubic;
	public static readonly EasingFunction EaseInQuart = LeanTween.easeInQuart;
	public static readonly EasingFunction EaseOutQuart = LeanTween.easeOutQuart;
	public static readonly EasingFunction EaseInOutQuart = LeanTween.easeInOutQuart;
	public static readonly EasingFunction EaseInQuint = LeanTween.easeInQuint;
	public static readonly EasingFunction EaseOutQuint = LeanTween.easeOutQuint;
	public static readonly EasingFunction EaseInOutQuint = LeanTween.easeInOutQuint;
	public static readonly EasingFunction EaseInSine = LeanTween.easeInSine;
	public static readonly EasingFunction EaseOutSine = LeanTween.easeOutSine;
	public static readonly EasingFunction EaseInOutSine = LeanTween.easeInOutSine;
	public static readonly EasingFunction EaseInExpo = LeanTween.easeInExpo;
	public static readonly EasingFunction EaseOutExpo = LeanTween.easeOutExpo;
	public static readonly EasingFunction EaseInOutExpo = LeanTween.easeInOutExpo;
	public static readonly EasingFunction EaseInCirc = LeanTween.easeInCirc;
	public static readonly EasingFunction EaseOutCirc = LeanTween.easeOutCirc;
	public static readonly EasingFunction EaseInOutCirc = LeanTween.easeInOutCirc;
	public static readonly EasingFunction EaseInBounce = LeanTween.easeInBounce;
	public static readonly EasingFunction EaseOutBounce = LeanTween.easeOutBounce;
	public static readonly EasingFunction EaseInOutBounce = LeanTween.easeInOutBounce;
	/// <summary>
	/// Back and elastic are wrapped in lambdas, not bound as method groups like the rest; each
	/// wrapper yields the same value as a direct call with start, end and t.
	/// </summary>
	public static readonly EasingFunction EaseInBack = (start, end, t) => LeanTween.easeInBack(start, end, t);
	public static readonly EasingFunction EaseOutBack = (start, end, t) => LeanTween.easeOutBack(start, end, t);
	public static readonly EasingFunction EaseInOutBack = (start, end, t) => LeanTween.easeInOutBack(start, end, t);
	public static readonly EasingFunction EaseInElastic = (start, end, t) => LeanTween.easeInElastic(start, end, t);
	public static readonly EasingFunction EaseOutElastic = (start, end, t) => LeanTween.easeOutElastic(start, end, t);
	public static readonly EasingFunction EaseInOutElastic = (start, end, t) => LeanTween.easeInOutElastic(start, end, t);
	public static readonly EasingFunction EaseSpring = LeanTween.spring;
	/// <summary>
	/// Each 01 variant fixes start at 0 and end at 1, so the result can be used directly as a Lerp
	/// factor.
	/// </summary>
	public static readonly EasingFunction01 EaseLinear01 = t => LeanTween.linear(0, 1, t);
	public static readonly EasingFunction01 EaseOutQuad01 = t => LeanTween.easeOutQuad(0, 1, t);
	public static readonly EasingFunction01 EaseInQuad01 = t => LeanTween.easeInQuad(0, 1, t);
	public static readonly EasingFunction01 EaseInOutQuad01 = t => LeanTween.easeInOutQuad(0, 1, t);
	public static readonly EasingFunction01 EaseInCubic01 = t => LeanTween.easeInCubic(0, 1, t);
	public static readonly EasingFunction01 EaseOutCubic01 = t => LeanTween.easeOutCubic(0, 1, t);
	public static readonly EasingFunction01 EaseInOutCubic01 = t => LeanTween.easeInOutCubic(0, 1, t);
	public static readonly EasingFunction01 EaseInQuart01 = t => LeanTween.easeInQuart(0, 1, t);
	public static readonly EasingFunction01 EaseOutQuart01 = t => LeanTween.easeOutQuart(0, 1, t);
	public static readonly EasingFunction01 EaseInOutQuart01 = t => LeanTween.easeInOutQuart(0, 1, t);
	public static readonly EasingFunction01 EaseInQuint01 = t => LeanTween.easeInQuint(0, 1, t);
	public static readonly EasingFunction01 EaseOutQuint01 = t => LeanTween.easeOutQuint(0, 1, t);
	public static readonly EasingFunction01 EaseInOutQuint01 = t => LeanTween.easeInOutQuint(0, 1, t);
	public static readonly EasingFunction01 EaseInSine01 = t => LeanTween.easeInSine(0, 1, t);
	public static readonly EasingFunction01 EaseOutSine01 = t => LeanTween.easeOutSine(0, 1, t);
	public static readonly EasingFunction01 EaseInOutSine01 = t => LeanTween.easeInOutSine(0, 1, t);
	public static readonly EasingFunction01 EaseInExpo01 = t => LeanTween.easeInExpo(0, 1, t);
	public static readonly EasingFunction01 EaseOutExpo01 = t => LeanTween.easeOutExpo(0, 1, t);
	public static readonly EasingFunction01 EaseInOutExpo01 = t => LeanTween.easeInOutExpo(0, 1, t);
	public static readonly EasingFunction01 EaseInCirc01 = t => LeanTween.easeInCirc(0, 1, t);
	public static readonly EasingFunction01 EaseOutCirc01 = t => LeanTween.easeOutCirc(0, 1, t);
	public static readonly EasingFunction01 EaseInOutCirc01 = t => LeanTween.easeInOutCirc(0, 1, t);
	public static readonly EasingFunction01 EaseInBounce01 = t => LeanTween.easeInBounce(0, 1, t);
	public static readonly EasingFunction01 EaseOutBounce01 = t => LeanTween.easeOutBounce(0, 1, t);
	public static readonly EasingFunction01 EaseInOutBounce01 = t => LeanTween.easeInOutBounce(0, 1, t);
	/// <summary>
	/// Back and elastic curves leave [0, 1] part way through, so callers that clamp will flatten
	/// the overshoot.
	/// </summary>
	public static readonly EasingFunction01 EaseInBack01 = t => LeanTween.easeInBack(0, 1, t);
	public static readonly EasingFunction01 EaseOutBack01 = t => LeanTween.easeOutBack(0, 1, t);
	public static readonly EasingFunction01 EaseInOutBack01 = t => LeanTween.easeInOutBack(0, 1, t);
	public static readonly EasingFunction01 EaseInElastic01 = t => LeanTween.easeInElastic(0, 1, t);
	public static readonly EasingFunction01 EaseOutElastic01 = t => LeanTween.easeOutElastic(0, 1, t);
	public static readonly EasingFunction01 EaseInOutElastic01 = t => LeanTween.easeInOutElastic(0, 1, t);
	public static readonly EasingFunction01 EaseSpring01 = t => LeanTween.spring(0, 1, t);

	/// <summary>
	/// Tweens Alpha of given graphic.
	/// </summary>
	/// <param name="graphic"><see cref="Graphic"/> to modify.</param>
	/// <param name="to">Alpha to tween to.</param>
	/// <param name="time">Tween time in seconds.</param>
	/// <param name="easeType">Ease of the tween.</param>
	/// <returns><c>LTDescr</c> to configure the tween.</returns>
	public static LTDescr TweenAlpha(this Graphic graphic, float to, float time = 1f, LeanTweenType easeType = LeanTweenType.linear)
	{
		// Placeholder only; onStart overwrites both colours before the first update reads them.
		Color fromColor = Color.black;
		Color toColor = Color.black;
		return CreateValueTween01
		(
			graphic.gameObject,
			time,
			easeType,
			() =>
			{
				// Captured at tween start rather than at call time, so a delay or an earlier tween
				// that changes the colour is taken into account. Only alpha changes; RGB keeps its
				// value at start.
				fromColor = graphic.color;
				toColor = fromColor.WithAlpha(to);
			},
			t => graphic.color = Color.Lerp(fromColor, toColor, t)
		);
	}
	
	/// <summary>
	/// Tweens color of given graphic.
	/// </summary>
	/// <param name="graphic"><see cref="Graphic"/> to modify.</param>
	/// <param name="to">Color to tween to.</param>
	/// <param name="time">Tween time in seconds.</param>
	/// <param name="easeType">Ease of the tween.</param>
	/// <returns><c>LTDescr</c> to configure the tween.</returns>
	public static LTDescr TweenColor(Graphic graphic, Color to, float time = 1f, LeanTweenType easeType = LeanTweenType.linear)
	{
		// Placeholder; replaced by the graphic's colour once the tween starts.
		Color from = Color.black;
		return CreateValueTween01
		(
			graphic.gameObject,
			time,
			easeType,
			() => from = graphic.color,
			t => graphic.color = Color.Lerp(from, to, t)
		);
	}
	
	/// <summary>
	/// Tweens pose of given game object.
	/// </summary>
	/// <param name="gameObject"><see cref="GameObject"/> to modify.</param>
	/// <param name="to">Pose to tween to.</param>
	/// <param name="time">Tween time in seconds.</param>
	/// <param name="easeType">Ease of the tween.</param>
	/// <returns><c>LTDescr</c> to configure the tween.</returns>
	public static LTDescr TweenPose(GameObject gameObject, Pose to, float time = 1f, LeanTweenType easeType = LeanTweenType.linear)
	{
		Transform transform = gameObject.transform;
		// Placeholder; the real start pose is read in onStart so a delayed tween begins from where
		// the object is then.
		Pose from = Pose.identity;
		return CreateValueTween01
		(
			gameObject,
			time,
			easeType,
			() => from = transform.GetPose(),
			t => transform.SetPose(from.LerpUnclamped(to, t))
		);
	}
	
	/// <summary>
	/// Tweens local pose of given game object.
	/// </summary>
	/// <param name="gameObject"><see cref="GameObject"/> to modify.</param>
	/// <param name="to">Pose to tween to.</param>
	/// <param name="time">Tween time in seconds.</param>
	/// <param name="easeType">Ease of the tween.</param>
	/// <returns><c>LTDescr</c> to configure the tween.</returns>
	public static LTDescr TweenLocalPose(this GameObject gameObject, Pose to, float time = 1f, LeanTweenType easeType = LeanTweenType.linear)
	{
		Transform transform = gameObject.transform;
		// Same as TweenPose but in parent space, so moving the parent during the tween does not
		// bend the path.
		Pose from = Pose.identity;
		return CreateValueTween01
		(
			gameObject,
			time,
			easeType,
			() => from = transform.GetLocalPose(),
			t => transform.SetLocalPose(from.LerpUnclamped(to, t))
		);
	}
	
	/// <summary>
	/// Tweens scaled pose of given game object.
	/// </summary>
	/// <param name="gameObject"><see cref="GameObject"/> to modify.</param>
	/// <param name="to">Scaled pose to tween to.</param>
	/// <param name="time">Tween time in seconds.</param>
	/// <param name="easeType">Ease of the tween.</param>
	/// <returns><c>LTDescr</c> to configure the tween.</returns>
	public static LTDescr TweenScaledPose(GameObject gameObject, ScaledPose to, float time = 1f, LeanTweenType easeType = LeanTweenType.linear)
	{
		Transform transform = gameObject.transform;
		// Placeholder; overwritten with the current scaled pose when the tween starts.
		ScaledPose from = ScaledPose.identity;
		return CreateValueTween01
		(
			gameObject,
			time,
			easeType,
			() => from = transform.GetScaledPose(),
			t => transform.SetScaledPose(from.LerpUnclamped(to, t))
		);
	}

	/// <summary>
	/// Tweens local scaled pose of given game object.
	/// </summary>
	/// <param name="gameObject"><see cref="GameObject"/> to modify.</param>
	/// <param name="to">Scaled pose to tween to.</param>
	/// <param name="time">Tween time in seconds.</param>
	/// <param name="easeType">Ease of the tween.</param>
	/// <returns><c>LTDescr</c> to configure the tween.</returns>
	public static LTDescr TweenLocalScaledPose(this GameObject gameObject, ScaledPose to, float time = 1f, LeanTweenType easeType = LeanTweenType.linear)
	{
		Transform transform = gameObject.transform;
		// Placeholder; overwritten with the current local scaled pose when the tween starts.
		ScaledPose from = ScaledPose.identity;
		return CreateValueTween01
		(
			gameObject,
			time,
			easeType,
			() => from = transform.GetLocalScaledPose(),
			t => transform.SetLocalScaledPose(from.LerpUnclamped(to, t))
		);
	}

	/// <summary>
	/// Creates and configures a tween that tweens a value between 0 and 1 with consistent performance, unlike <see cref="LTSpline"/>.
	/// </summary>
	/// <param name="gameObject"><c>GameObject</c> to attach the tween to.</param>
	/// <param name="time">Tween time in seconds.</param>
	/// <param name="easeType">Ease of the tween.</param>
	/// <param name="onStart">On start of the tween, usually where you capture the start values.</param>
	/// <param name="onUpdate">Set/get values from interpolated normalized time [0, 1].</param>
	/// <returns><c>LTDescr</c> to configure the tween.</returns>
	public static LTDescr CreateValueTween01(GameObject gameObject, float time, LeanTweenType easeType, Action onStart, Action<float> onUpdate)
	{
		// Tweens a plain float from 0 to 1 and leaves all interpolation to onUpdate, so each tween
		// needs only the one value; t is already eased by LeanTween. For example, with easeInQuad
		// at half time onUpdate receives 0.25.
		LTDescr ltDescr = LeanTween.value(gameObject, 0f, 1f, time)
		                   .setOnStart(onStart)
		                   .setOnUpdate(onUpdate);
		// Ease is applied last so a linear tween keeps LeanTween's default ease with no extra
		// call.
		return WithEaseTypeConfigured(easeType, ltDescr);
	}
	
	/// <summary>
	/// Configures given ease type on given <paramref name="ltDescr"/> if the ease type is not <see cref="LeanTweenType.linear"/>.
	/// </summary>
	/// <param name="easeType">Ease of the tween.</param>
	/// <param name="ltDescr"><c>LTDescr</c> to configure.</param>
	/// <returns><paramref name="ltDescr"/>.</returns>
	public static LTDescr WithEaseTypeConfigured(LeanTweenType easeType, LTDescr ltDescr)
	{
		// Linear skips setEase entirely and leaves the descriptor as it is.
		return easeType != LeanTweenType.linear ? ltDescr.setEase(easeType) : ltDescr;
	}

	/// <summary>
	/// Gets the equivalent easing function for given ease type.
	/// </summary>
	/// <param name="easeType">Tween ease type.</param>
	/// <returns>Easing function, or <c>null</c> if given ease type is not known or supported.</returns>
	public static EasingFunction GetEasingFunction(LeanTweenType easeType)
	{
		// Types that have no entry, such as animation curves or punch, give null; callers must
		// check for it.
		return easeType switch
		{
			LeanTweenType.linear => EaseLinear,
			LeanTweenType.easeOutQuad => EaseOutQuad,
			LeanTweenType.easeInQuad => EaseInQuad,
			LeanTweenType.easeInOutQuad => EaseInOutQuad,
			LeanTweenType.easeInCubic => EaseInCubic,
			LeanTweenType.easeOutCubic => EaseOutCubic,
			LeanTweenType.easeInOutCubic => EaseInOutCubic,
			LeanTweenType.easeInQuart => EaseInQuart,
			LeanTweenType.easeOutQuart => EaseOutQuart,
			LeanTweenType.easeInOutQuart => EaseInOutQuart,
			LeanTweenType.easeInQuint => EaseInQuint,
			LeanTweenType.easeOutQuint => EaseOutQuint,
			LeanTweenType.easeInOutQuint => EaseInOutQuint,
			LeanTweenType.easeInSine => EaseInSine,
			LeanTweenType.easeOutSine => EaseOutSine,
			LeanTweenType.easeInOutSine => EaseInOutSine,
			LeanTweenType.easeInExpo => EaseInExpo,
			LeanTweenType.easeOutExpo => EaseOutExpo,
			LeanTweenType.easeInOutExpo => EaseInOutExpo,
			LeanTweenType.easeInCirc => EaseInCirc,
			LeanTweenType.easeOutCirc => EaseOutCirc,
			LeanTweenType.easeInOutCirc => EaseInOutCirc,
			LeanTweenType.easeInBounce => EaseInBounce,
			LeanTweenType.easeOutBounce => EaseOutBounce,
			LeanTweenType.easeInOutBounce => EaseInOutBounce,
			LeanTweenType.easeInBack => EaseInBack,
			LeanTweenType.easeOutBack => EaseOutBack,
			LeanTweenType.easeInOutBack => EaseInOutBack,
			LeanTweenType.easeInElastic => EaseInElastic,
			LeanTweenType.easeOutElastic => EaseOutElastic,
			LeanTweenType.easeInOutElastic => EaseInOutElastic,
			LeanTweenType.easeSpring => EaseSpring,
			_ => null
		};
	}

	/// <summary>
	/// Gets the equivalent easing function (normalized; between 0 and 1) for given ease type.
	/// </summary>
	/// <param name="easeType">Tween ease type.</param>
	/// <returns>Normalized easing function (between 0 and 1), or <c>null</c> if given ease type is not known or supported.</returns>
	public static EasingFunction01 GetEasingFunction01(LeanTweenType easeType)
	{
		// Same mapping as GetEasingFunction but returning the normalized variants; null for any
		// type without an entry.
		return easeType switch
		{
			LeanTweenType.linear => EaseLinear01,
			LeanTweenType.easeOutQuad => EaseOutQuad01,
			LeanTweenType.easeInQuad => EaseInQuad01,
			LeanTweenType.easeInOutQuad => EaseInOutQuad01,
			LeanTweenType.easeInCubic => EaseInCubic01,
			LeanTweenType.easeOutCubic => EaseOutCubic01,
			LeanTweenType.easeInOutCubic => EaseInOutCubic01,
			LeanTweenType.easeInQuart => EaseInQuart01,
			LeanTweenType.easeOutQuart => EaseOutQuart01,
			LeanTweenType.easeInOutQuart => EaseInOutQuart01,
			LeanTweenType.easeInQuint => EaseInQuint01,
			LeanTweenType.easeOutQuint => EaseOutQuint01,
			LeanTweenType.easeInOutQuint => EaseInOutQuint01,
			LeanTweenType.easeInSine => EaseInSine01,
			LeanTweenType.easeOutSine => EaseOutSine01,
			LeanTweenType.easeInOutSine => EaseInOutSine01,
			LeanTweenType.easeInExpo => EaseInExpo01,
			LeanTweenType.easeOutExpo => EaseOutExpo01,
			LeanTweenType.easeInOutExpo => EaseInOutExpo01,
			LeanTweenType.easeInCirc => EaseInCirc01,
			LeanTweenType.easeOutCirc => EaseOutCirc01,
			LeanTweenType.easeInOutCirc => EaseInOutCirc01,
			LeanTweenType.easeInBounce => EaseInBounce01,
			LeanTweenType.easeOutBounce => EaseOutBounce01,
			LeanTweenType.easeInOutBounce => EaseInOutBounce01,
			LeanTweenType.easeInBack => EaseInBack01,
			LeanTweenType.easeOutBack => EaseOutBack01,
			LeanTweenType.easeInOutBack => EaseInOutBack01,
			LeanTweenType.easeInElastic => EaseInElastic01,
			LeanTweenType.easeOutElastic => EaseOutElastic01,
			LeanTweenType.easeInOutElastic => EaseInOutElastic01,
			LeanTweenType.easeSpring => EaseSpring01,
			_ => null
		};
	}

	/// <summary>
	/// Gets the opposite ease type for given easeType.
	/// </summary>
	/// <param name="easeType">Original ease type.</param>
	/// <param name="fallbackEaseType">Ease type to return for ease types that have no opposite.</param>
	/// <returns>Ease type according to the description.</returns>
	public static LeanTweenType GetFlippedEaseType(LeanTweenType easeType, LeanTweenType fallbackEaseType = LeanTweenType.linear)
	{
		// In and Out of one family swap, so playing a tween back in reverse follows the same
		// shape; InOut curves, and linear, map to themselves.
		switch (easeType)
		{
			case LeanTweenType.linear:
				return LeanTweenType.linear;
			case LeanTweenType.easeOutQuad:
				return LeanTweenType.easeInQuad;
			case LeanTweenType.easeInQuad:
				return LeanTweenType.easeOutQuad;
			case LeanTweenType.easeInOutQuad:
				return LeanTweenType.easeInOutQuad;
			case LeanTweenType.easeInCubic:
				return LeanTweenType.easeOutCubic;
			case LeanTweenType.easeOutCubic:
				return LeanTweenType.easeInCubic;
			case LeanTweenType.easeInOutCubic:
				return LeanTweenType.easeInOutCubic;
			case LeanTweenType.easeInQuart:
				return LeanTweenType.easeOutQuart;
			case LeanTweenType.easeOutQuart:
				return LeanTweenType.easeInQuart;
			case LeanTweenType.easeInOutQuart:
				return LeanTweenType.easeInOutQuart;
			case LeanTweenType.easeInQuint:
				return LeanTweenType.easeOutQuint;
			case LeanTweenType.easeOutQuint:
				return LeanTweenType.easeInQuint;
			case LeanTweenType.easeInOutQuint:
				return LeanTweenType.easeInOutQuint;
			case LeanTweenType.easeInSine:
				return LeanTweenType.easeOutSine;
			case LeanTweenType.easeOutSine:
				return LeanTweenType.easeInSine;
			case LeanTweenType.easeInOutSine:
				return LeanTweenType.easeInOutSine;
			case LeanTweenType.easeInExpo:
				return LeanTweenType.easeOutExpo;
			case LeanTweenType.easeOutExpo:
				return LeanTweenType.easeInExpo;
			case LeanTweenType.easeInOutExpo:
				return LeanTweenType.easeInOutExpo;
			case LeanTweenType.easeInCirc:
				return LeanTweenType.easeOutCirc;
			case LeanTweenType.easeOutCirc:
				return LeanTweenType.easeInCirc;
			case LeanTweenType.easeInOutCirc:
				return LeanTweenType.easeInOutCirc;
			case LeanTweenType.easeInBounce:
				return LeanTweenType.easeOutBounce;
			case LeanTweenType.easeOutBounce:
				return LeanTweenType.easeInBounce;
			case LeanTweenType.easeInOutBounce:
				return LeanTweenType.easeInOutBounce;
			case LeanTweenType.easeInBack:
				return LeanTweenType.easeOutBack;
			case LeanTweenType.easeOutBack:
				return LeanTweenType.easeInBack;
			case LeanTweenType.easeInOutBack:
				return LeanTweenType.easeInOutBack;
			case LeanTweenType.easeInElastic:
				return LeanTweenType.easeOutElastic;
			case LeanTweenType.easeOutElastic:
				return LeanTweenType.easeInElastic;
			case LeanTweenType.easeInOutElastic:
				return LeanTweenType.easeInOutElastic;
			// easeSpring and every type with no case here fall through to fallbackEaseType.
			default:
				return fallbackEaseType;
		}

	}
}
