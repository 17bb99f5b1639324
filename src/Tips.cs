/*
 * Serves gameplay tips in a fixed rotation and word-wraps each one to fit a text box. GetNextTip
 * reads the tip at Global.GameData.TipIndex and advances that index, wrapping to 0 after the last
 * tip, so the rotation position lives in the game data. It then rebuilds the tip word by word,
 * measuring with the given font and inserting line breaks.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    public static class Tips
    {
        private static string[] m_Tips =
        {
            "When releasing a ball, press the trigger sharply for a lower angle or slowly for a higher angle trajectory.",
            "Learn the bosses patterns to defeat them.",
            "Pure red coloured mutators are negative in their effect, a mutator with any green colouring is positive.",
            "Mutators have a limited effect time which can be enhanced via an upgrade.",
            "Only positive mutators are affected by the mutator time upgrade.",
            "Extra lives are gained at scoring intervals depending on the difficulty level.",
            "Death blossom bricks will explode into pieces which can destroy the platform.",
            "Use key bricks to destroy eternal bricks.",
            "Choose your upgrades carefully, sometimes it's wisest to save your XP.",
            "Setup your game to make it easier or harder via the menu options.",
            "Auto-Assist setting will slow balls down as they near the platform area, low or high setting affects the amount of deceleration.",
            "Some bosses will destroy the ball and fire their own, the green ones must be deflected back to defeat them.",
            "The explosive ball mutator allows the ball to smash through bricks but not mechanoids.",
            "Earn skill bonus by maximising the number of times the ball bounces directly from platform to brick without hitting a wall.",
            "The perfect round bonus is earned by not losing a life during a level.",
            "Continue game will start you at the level after the last boss you defeated, with your upgrade levels reset.",
            "The credit sequence can be viewed at any time once you have completed the game on any difficulty level."
        };

        public static string GetNextTip(SpriteFont font, float textBoxWidth)
        {
            // GameData must be set and TipIndex must be within the array before this is called.
            string thisTip = m_Tips[Global.GameData.TipIndex];
            Global.GameData.TipIndex++;
            if (Global.GameData.TipIndex >= m_Tips.Length)
                Global.GameData.TipIndex = 0;

            // Cutoff width so line doesn't spill outside textbox
            float myLineCheck = 0.0f;
            string[] lineWords = thisTip.Split(' ');
            string tipOut = string.Empty;
            for (int i = 0; i < lineWords.Length; i++)
            {
                // The running width counts a space before every word except the first on a line. A
                // word that brings it to or past the box width starts a new line instead. Example
                // with width 100, 40-pixel words and a 5-pixel space: 40, then 85, then 130, which
                // breaks.
                float wordWidth = font.MeasureString(lineWords[i]).X;
                // with the space before it, unless it starts the line
                myLineCheck += (myLineCheck > 0.0f ? font.MeasureString(" ").X : 0.0f) + wordWidth;
                if (myLineCheck >= textBoxWidth)
                {
                    // Even the first word wraps if it alone reaches the box width, so the output
                    // then begins with a line break.
                    tipOut += Environment.NewLine;
                    myLineCheck = 0.0f;
                }
                else if (myLineCheck > wordWidth)
                    tipOut += " ";

                tipOut += lineWords[i];

                // After a break, the new line's width restarts at the word just placed.
                if (myLineCheck == 0.0f)
                    myLineCheck = wordWidth;
            }

            return tipOut;
        }
    }
}
