/*
 * Splits one article-position screen into small notifying interfaces for quantity entry, expiry
 * date, article markers, position title, info popup, action menu and position list. All but the
 * menu interface expose CurrentPosition, so an implementer that covers several of them serves one
 * shared position. A source enum lists the five workflows a result can come from.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Realms;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.ArtikelList
{
  /// <summary>
  /// The explicit values 0 to 4 keep each source's number fixed even if the members are reordered,
  /// which matters wherever the number is stored or compared.
  /// </summary>
  public enum ArtikelResult_Source
  {
    Wareneingang = 0,
    PermanenteInventur = 1,
    Stichtagsinventur = 2,
    Sichtkontrolle = 3,
    Nachraeumliste = 4
  }

  #region Sub-Interfaces


  // Partielle Interfaces zur Trennung, bspw. in Xaml-Datei,
  // anderem View
  public interface IMengeViewModel : INotifyPropertyChanged
  {
    /// <summary>
    /// Das Prefix für die Menge. + oder ± oder -.
    /// </summary>
    string MengeLabel { get; }

    bool IsEnteringMenge { get; }

    /// <summary>
    /// Aktuell verwendete Tastaturausprägung für die Mengeneingabe.
    /// </summary>
    int KeyboardMode { get; }

    ArtikelPositionViewModel CurrentPosition { get; }
  }

  public interface IVerfalldatumViewModel : INotifyPropertyChanged
  {
    bool IsVerfalldatumWarning { get; }
    bool IsVerfalldatumMissing { get; }
    bool IsVerfalldatumError { get; }
    bool IsEnteringVerfalldatum { get; }
    bool IsVerfalldatumBlinking { get; }
    string VerfalldatumBlinkingLabel { get; }
    /// <summary>
    /// This is declared separately from IMengeViewModel's KeyboardMode. A class implementing both
    /// therefore satisfies both with one property unless it implements either explicitly.
    /// </summary>
    int KeyboardMode { get; }

    ArtikelPositionViewModel CurrentPosition { get; }
  }

  public interface IArtikelKennzeichenViewModel : INotifyPropertyChanged
  {
    bool IsVerfallkontrolleBlinking { get; }
    /// <summary>
    /// This has the same name and type as in IVerfalldatumViewModel, so one implementing property
    /// answers both interfaces.
    /// </summary>
    bool IsVerfalldatumMissing { get; }

    ArtikelPositionViewModel CurrentPosition { get; }
  }

  public interface IPositionBezeichnungViewModel : INotifyPropertyChanged
  {
    bool IsArtikelBlinking { get; }
    bool IsArtikelWarning { get; }
    bool IsArtikelError { get; }
    /// <summary>
    /// This is the only setter in this interface, which lets a bound view write the flag back.
    /// </summary>
    bool IsMehrfacherfassung { get; set; }

    ArtikelPositionViewModel CurrentPosition { get; }
  }

  public interface IPositionsInfoPopupViewModel : INotifyPropertyChanged
  {
    ArtikelPositionViewModel CurrentPosition { get; }

    /// <summary>
    /// This is typed as the Xamarin.Forms Command class rather than ICommand, unlike
    /// ClosePositionMenu and PositionTapped, so implementers must supply that concrete class.
    /// </summary>
    Command ClosePositionInfo { get; }

    /// <summary>
    /// Both flags are settable, so the popup's open state and its blinking can be driven from
    /// outside the implementing class.
    /// </summary>
    bool IsPositionInfoOpen { get; set; }
    bool IsPositionInfoBesorgerBlinking { get; set; }
  }

  public interface IPositionMenuViewModel : INotifyPropertyChanged
  {
    Command SwitchAnsichtListe { get; }
    Command SwitchAnsichtKamera { get; }
    Command ChangeLagerort { get; }
    Command PositionUebernehmen { get; }
    Command ShowPositionInfo { get; }
    Command ShowLagerkorrektur { get; }
    Command ShowLagerkapazitaet { get; }
    Command CreateInventurvormerkung { get; }
    Command PrintPreisetikett { get; }
    Command PositionLoeschen { get; }
    ICommand ClosePositionMenu { get; }

    bool IsLeftHanded { get; }
    bool IsAIT2 { get; }

    bool IsCurrentPositionLoaded { get; }
    bool IsSichtGroupVisible { get; }
  }

  public interface IPositionListViewModel : INotifyPropertyChanged
  {
    ICommand PositionTapped { get; }

    ArtikelPositionViewModel CurrentPosition { get; }
    /// <summary>
    /// ObservableCollection raises its own change notifications, so a bound list follows added or
    /// removed positions without a PropertyChanged event.
    /// </summary>
    ObservableCollection<ArtikelPositionViewModel> Positionen { get; }
  }

  #endregion
}
