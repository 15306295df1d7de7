/*
 * Steps through the intro pages given by Title and Text, formatting each translated text with the
 * worker area name. It then hands off to Intro2: in worker mode that happens on the second page,
 * with tutorial buttons hidden, and otherwise after the last page, with tutorial buttons shown.
 */
using UnityEngine;
using Crucible.Extensions;
using Crucible.UI;
using Widgets = Crucible.UI.Widgets;
using Crucible.Localization;

#pragma warning disable 0618
public class Intro : MonoBehaviour
{
    public Intro2 PartTwo;
    UserInterface ui;
    int _currentIndex = 0;

    public string[] Title;
    public string[] Text;
    public Texture Image;

    private void Start()
    {
        ui = GetComponent<UserInterface>();
        Game game = FindObjectOfType(typeof(Game)) as Game;

        Widgets.Image imageWidget = ui.GetWidget<Widgets.Image>("Image");
        imageWidget.Texture = Image;

        Widget titleWidget = ui.GetWidget("Frame");
        titleWidget.Text = Title[_currentIndex];

        Widget textWidget = ui.GetWidget("Text");
        textWidget.Text = string.Format(Localizer.Translate(Text[_currentIndex]), game.PlayAsWorkerAreaName);

        // Without an image, the text moves up to the image's top and the frame shrinks by the
        // image height.
        if (!Image)
        {
            textWidget.LocalRect = textWidget.LocalRect.WithTop(imageWidget.LocalRect.yMin);
            titleWidget.LocalRect = titleWidget.LocalRect.WithHeight(titleWidget.LocalRect.height - imageWidget.LocalRect.height);
        }
    }

    void OKButton_Clicked()
    {
        Game game = FindObjectOfType(typeof(Game)) as Game;

        // Title needs at least as many entries as Text, since both are indexed with the same page
        // number.
        if ((++_currentIndex) < Text.Length)
        {
            // In worker mode Intro2 opens with only its OK button while the intro keeps paging.
            if (_currentIndex == 1 && game.Config.PlayAsWorker)
            {
                PartTwo.Show(!game.Config.PlayAsWorker);
            }
            ui.GetWidget("Frame").Text = Title[_currentIndex];
            ui.GetWidget("Text").Text = string.Format(Localizer.Translate(Text[_currentIndex]), game.PlayAsWorkerAreaName);
        }
        else
        {
            ui.enabled = false;
            if (!game.Config.PlayAsWorker)
            {
                PartTwo.Show(!game.Config.PlayAsWorker);
            }
        }
    }   
}
