namespace MaterialDesignThemes.Wpf { }
