# Test helper: acts on the program's windows on the X display as a user does.
#   close TITLE: asks the window whose title starts with TITLE to close (its close box)
#   click DIALOG BUTTON: waits for the dialog DIALOG, then clicks its button BUTTON
#   count TITLE: prints how many windows titled TITLE are shown
import sys
import time
from Xlib import X, display, protocol
from Xlib.ext import xtest

screen = display.Display()
root = screen.screen().root


def windows(title, parent=root):
    for window in parent.query_tree().children:
        name = window.get_wm_name()
        if name and name.startswith(title) and window.get_attributes().map_state == X.IsViewable:
            yield window
        yield from windows(title, window)


command, title = sys.argv[1], sys.argv[2]
if command == "close":
    window = next(windows(title))
    data = (32, [screen.intern_atom("WM_DELETE_WINDOW"), X.CurrentTime, 0, 0, 0])
    window.send_event(protocol.event.ClientMessage(window=window, client_type=screen.intern_atom("WM_PROTOCOLS"), data=data))
elif command == "click":
    for _ in range(150):
        dialog = next(windows(title), None)
        if dialog:
            break
        time.sleep(0.1)
    button = next(windows(sys.argv[3], dialog))
    size = button.get_geometry()
    place = root.translate_coords(button, size.width // 2, size.height // 2)
    xtest.fake_input(screen, X.MotionNotify, x=place.x, y=place.y)
    xtest.fake_input(screen, X.ButtonPress, 1)
    xtest.fake_input(screen, X.ButtonRelease, 1)
elif command == "count":
    print(len(list(windows(title))))
screen.sync()
