# Builds FXMS with Debian's Mono into bin/; README.md says what to install.
MCS = mcs -sdk:4.8
BIN = bin
SOURCES = $(wildcard src/*.cs)
TESTS = $(wildcard tests/*.cs)
RESOURCES = $(wildcard res/*)

all: $(BIN)/FXMS.exe $(BIN)/libwinmm.so $(BIN)/libkernel32.so $(BIN)/FXMS.exe.config $(BIN)/FXMS.chm

$(BIN)/FXMS.resources: $(RESOURCES)
	mkdir -p $(BIN)
	resgen res/FXMS.resx $@

$(BIN)/FXMS.exe: $(SOURCES) $(BIN)/FXMS.resources
	$(MCS) -target:winexe -unsafe -r:System.Windows.Forms -r:System.Drawing -r:System.Xml -resource:$(BIN)/FXMS.resources,FXMS.resources -out:$@ $(SOURCES)

# The sound-device stand-in, found by Mono beside FXMS.exe for winmm.dll and kernel32.dll.
$(BIN)/lib%.so: stubs/%.c
	mkdir -p $(BIN)
	gcc -shared -fPIC -O2 -Wall -o $@ $< -lpthread

$(BIN)/FXMS.exe.config: FXMS.exe.config
	mkdir -p $(BIN)
	cp $< $@

# The viewer reads the page as Latin-1, so its Japanese goes in as character references.
$(BIN)/FXMS.chm: help/FXMS.hhp help/FXMS.html
	mkdir -p $(BIN)/help
	cp help/FXMS.hhp $(BIN)/help/
	perl -CSD -pe 's/([^\x00-\x7f])/sprintf("&#%d;", ord($$1))/ge' help/FXMS.html > $(BIN)/help/FXMS.html
	cd $(BIN)/help && chmcmd --verbosity 0 FXMS.hhp
	mv $(BIN)/help/FXMS.chm $@
	rm -r $(BIN)/help

$(BIN)/FXMS.Tests.dll: $(TESTS) $(BIN)/FXMS.exe
	$(MCS) -target:library -r:$(BIN)/FXMS.exe -r:System.Windows.Forms -r:System.Drawing -r:Mono.Posix -pkg:nunit -out:$@ $(TESTS)

test: all $(BIN)/FXMS.Tests.dll
	cd $(BIN) && nunit-console -nologo -noshadow FXMS.Tests.dll

run: all
	cd $(BIN) && mono FXMS.exe

clean:
	rm -rf $(BIN)

.PHONY: all test run clean
