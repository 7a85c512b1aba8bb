/*
 * Lists the places a log can be written: screen, file or console.
 */
using System;

public enum LogContainer
{
    Screen,
    File,
    Console
}
