/*! Called by LangManager when the current language changes */
public delegate void LanguageChangedDelegate();
