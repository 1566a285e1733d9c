using UnityEngine;
using UnityEngine.UI;
using Assets.Source.Masters;

/// <summary>
/// Shows tutorial messages one at a time; nextState is the game state that follows the last one.
/// </summary>
public class Tutorial : MonoBehaviour
{
    public GameMaster.GameState nextState;
    public string[] tutText;
    public int currentMessage;
    public Text messageText;

    public void UpdateTutorText(string[] messages)
    {
        tutText = messages;
        currentMessage = 0;
        messageText.text = tutText[currentMessage];
    }

    public void NextMessage()
    {
        currentMessage++;
        messageText.text = tutText[currentMessage];
    }
}
