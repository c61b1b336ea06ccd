using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Tutorial rules that the client and the server both check a player's tutorial state with.
    /// </summary>
    public interface IGameTutorialProvider
    {
        int GetTutorialsCompleted(int stepsCompleted);
        bool TutorialStateIsValid(MetaRuleset rules, Player player, Tutorial currentTutorial, int currentStep, DateTime currentTime);
    }
}
