MCS = mcs -pkg:gtk-sharp-2.0 -pkg:glade-sharp-2.0 -r:Mono.Posix
SOURCES = $(wildcard src/*.cs src/ClamAv/*.cs stubs/*.cs)

bin/corbicula.exe: $(SOURCES) src/corbicula.glade bin/libclamav.so
	$(MCS) -out:$@ -resource:src/corbicula.glade,corbicula.glade $(SOURCES)

bin/libclamav.so: stubs/clamav.c
	mkdir -p bin
	gcc -shared -fPIC -o $@ $< -ldl

bin/tests.dll: bin/corbicula.exe $(wildcard tests/*.cs)
	$(MCS) -target:library -pkg:nunit -r:$< -out:$@ $(wildcard tests/*.cs)

check: bin/tests.dll
	HOME=$$(mktemp -d) dbus-run-session -- xvfb-run -a nunit-console -nologo -noshadow -nothread $<

run: bin/corbicula.exe
	PATH=$(CURDIR)/stubs:$$PATH mono $<

.PHONY: check run
