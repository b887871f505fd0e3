/*
 * Draws a number with one sprite per character, taking digit and separator images from
 * numberBases_. onUpdate formats value, with group separators if isComma_ is set. It walks the
 * string from its last character so numbers_[0] shows the ones digit. Slots beyond the string's
 * length are hidden.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using game.util;

namespace game.common.ngui {
    /// <summary>
    /// skinが1で数値表記したいときはこれを使用する
    /// </summary>
    public class SpriteNumber : Number {
        protected override void onUpdate() {
            long value = base.value;
            string valueString = isComma_ ? makeCommaValue(value) : value.ToString();
            // numbers_ needs at least as many slots as the formatted string has characters, or the
            // index throws.
            foreach(int index in Range.each(valueString.Length)) {
                // Slots fill from right to left: for 1,234, slot 0 gets 4, slot 1 gets 3, slot 2
                // gets 2, slot 3 the comma and slot 4 the 1.
                int reverse = valueString.Length - index - 1;
                int position = index;
                char number = valueString[reverse];
                // A comma, or any character in the current culture's group separator, uses the
                // sprite at commaIndex_, which defaults to 10, the index right after the ten digit
                // images.
                if(number == ',' || NumberFormatInfo.CurrentInfo.NumberGroupSeparator.IndexOf(number) >= 0) {
                    numbers_[position].sprite2D = numberBases_[commaIndex_];
                } else {
                    // Character arithmetic maps '0' to 0 through '9' to 9, so numberBases_ must
                    // hold the digit images at indexes 0 to 9.
                    int i = number - '0';
                    numbers_[position].sprite2D = numberBases_[i];
                }
                numbers_[position].gameObject.SetActive(true);
            }

            // The remaining slots past the string length are hidden, so a shorter number leaves no
            // stale digits showing.
            foreach(int index in Range.each(valueString.Length, numbers_.Count)) {
                int position = index;
                numbers_[position].gameObject.SetActive(false);
            }
        }

        [SerializeField]
        private List<UI2DSprite> numbers_ = null;
        [SerializeField]
        private List<Sprite> numberBases_ = null;
        [SerializeField]
        private bool isComma_ = false;
        [SerializeField]
        private int commaIndex_ = 10;
    }
}
