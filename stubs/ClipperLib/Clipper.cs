namespace ClipperLib { }
