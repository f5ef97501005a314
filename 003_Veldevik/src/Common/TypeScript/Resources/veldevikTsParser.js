// veldevikTsParser: the bridge between Veldevik.Common.TypeScript (V8Parser, TsCompiler,
// SymbolLoader, TsClrInheritanceParser, TsClrCastParser) and the TypeScript compiler (the global
// `ts` of the typescript package, which the ParserBundle holds before this file).
// Every file is read through the site the .NET side passes in (IFileSystemSite: fileExists,
// readAllTextFromFile, writeFile, getCurrentDirectory, readDirectory). Lines and characters are
// 0-based. `clrTracer` is the host object ParserBundleLoader registers.
var veldevikTsParser = (function () {
    "use strict";

    function trace(message) {
        if (typeof clrTracer !== "undefined") clrTracer.Trace(message);
    }

    function isMissing(value) {
        return value === undefined || value === null;
    }

    // A .NET array (host object) or a script array as a script array.
    function toArray(value) {
        if (isMissing(value)) return [];
        if (Array.isArray(value)) return value;
        var result = [];
        var length = value.Length !== undefined ? value.Length : value.length;
        for (var i = 0; i < length; i++) result.push(value[i]);
        return result;
    }

    function normalize(fileName) {
        return fileName.replace(/\\/g, "/");
    }

    var defaultCompilerOptions = {
        target: ts.ScriptTarget.ES5,
        module: ts.ModuleKind.None,
        allowJs: true,
        allowNonTsExtensions: true,
        noEmitOnError: false,
    };

    // Files the site serves (type definitions, lib.d.ts, files on disk), read once per host.
    function createSiteReader(site) {
        var texts = new Map();
        return {
            fileExists: function (fileName) {
                return texts.has(fileName) || !!site.fileExists(fileName);
            },
            readFile: function (fileName) {
                if (texts.has(fileName)) return texts.get(fileName);
                if (!site.fileExists(fileName)) return undefined;
                var text = site.readAllTextFromFile(fileName);
                texts.set(fileName, text);
                return text;
            },
            getCurrentDirectory: function () {
                return normalize(site.getCurrentDirectory());
            },
        };
    }

    function createCompilerHost(site, options, overrides) {
        var reader = createSiteReader(site);
        var sourceFiles = new Map();
        return {
            getSourceFile: function (fileName, languageVersion) {
                var text = overrides && overrides.has(normalize(fileName)) ? overrides.get(normalize(fileName)) : reader.readFile(fileName);
                if (text === undefined) return undefined;
                var key = fileName + "|" + text.length;
                if (!sourceFiles.has(key)) sourceFiles.set(key, ts.createSourceFile(fileName, text, languageVersion, true));
                return sourceFiles.get(key);
            },
            getDefaultLibFileName: function () {
                return ts.combinePaths(reader.getCurrentDirectory(), "lib.d.ts");
            },
            writeFile: function (fileName, data) {
                site.writeFile(fileName, data);
            },
            getCurrentDirectory: reader.getCurrentDirectory,
            getCanonicalFileName: function (fileName) {
                return fileName;
            },
            useCaseSensitiveFileNames: function () {
                return true;
            },
            getNewLine: function () {
                return "\n";
            },
            fileExists: function (fileName) {
                return (overrides && overrides.has(normalize(fileName))) || reader.fileExists(fileName);
            },
            readFile: function (fileName) {
                return overrides && overrides.has(normalize(fileName)) ? overrides.get(normalize(fileName)) : reader.readFile(fileName);
            },
            directoryExists: function () {
                return true;
            },
            getDirectories: function () {
                return [];
            },
        };
    }

    // A diagnostic as Veldevik.Common.TypeScript.Types.Diagnostic.FromJs reads it.
    function toDiagnostic(d) {
        var result = {
            filePath: d.file ? d.file.fileName : undefined,
            code: d.code,
            messageText: ts.flattenDiagnosticMessageText(d.messageText, "\n"),
            start: d.start,
            length: d.length,
            category: d.category,
        };
        if (d.file && d.start !== undefined) {
            var lc = d.file.getLineAndCharacterOfPosition(d.start);
            result.lineIndex = lc.line;
            result.columnIndex = lc.character;
        }
        return result;
    }

    // The members of the .NET side's FormatCodeOptions, in the order of its constructor.
    var formatOptionNames = [
        "InsertSpaceAfterCommaDelimiter", "InsertSpaceAfterSemicolonInForStatements", "InsertSpaceBeforeAndAfterBinaryOperators",
        "InsertSpaceAfterConstructor", "InsertSpaceAfterKeywordsInControlFlowStatements",
        "InsertSpaceAfterFunctionKeywordForAnonymousFunctions", "InsertSpaceAfterOpeningAndBeforeClosingNonemptyParenthesis",
        "InsertSpaceAfterOpeningAndBeforeClosingNonemptyBrackets", "InsertSpaceAfterOpeningAndBeforeClosingNonemptyBraces",
        "InsertSpaceAfterOpeningAndBeforeClosingTemplateStringBraces", "InsertSpaceAfterOpeningAndBeforeClosingJsxExpressionBraces",
        "InsertSpaceAfterTypeAssertion", "InsertSpaceBeforeFunctionParenthesis", "PlaceOpenBraceOnNewLineForFunctions",
        "PlaceOpenBraceOnNewLineForControlBlocks", "InsertSpaceBeforeTypeAnnotation", "BaseIndentSize", "IndentSize", "TabSize",
        "NewLineCharacter", "ConvertTabsToSpaces", "IndentStyle",
    ];

    function camelCase(name) {
        return name.charAt(0).toLowerCase() + name.substring(1);
    }

    // FormatCodeOptions of the .NET side (or of getDefaultFormatCodeOptions) as FormatCodeSettings.
    function toFormatSettings(o) {
        var settings = ts.getDefaultFormatCodeSettings("\n");
        if (isMissing(o)) return settings;
        formatOptionNames.forEach(function (name) {
            var value = o[name];
            if (isMissing(value)) value = o[camelCase(name)];
            if (!isMissing(value)) settings[camelCase(name)] = value;
        });
        // Sizes of 0 mean "not set" on the .NET side.
        if (!settings.indentSize) settings.indentSize = 4;
        if (!settings.tabSize) settings.tabSize = 4;
        if (!settings.newLineCharacter) settings.newLineCharacter = "\n";
        return settings;
    }

    // FormatCodeSettings as the .NET side reads them (every member set).
    function toFormatCodeOptions(settings) {
        var result = {};
        formatOptionNames.forEach(function (name) {
            var value = settings[camelCase(name)];
            if (/^(Insert|Place|Convert)/.test(name)) value = !!value;
            else if (name === "NewLineCharacter") value = value || "\n";
            else value = value || 0;
            result[name] = value;
        });
        result.insertSpaceBeforeTypeAnnotation = result.InsertSpaceBeforeTypeAnnotation;
        return result;
    }

    function nodeName(node) {
        return node.name && node.name.escapedText !== undefined ? String(node.name.escapedText) : undefined;
    }

    // A node as plain data (Veldevik.Common.TypeScript.Types.NodeData / V8Parser.MakeNodeFromData).
    function nodeData(node, sourceFile, recursive) {
        var result = {
            name: nodeName(node),
            start: node.getStart(sourceFile),
            end: node.getEnd(),
            kind: node.kind,
            text: node.getText(sourceFile),
        };
        if (recursive) result.children = node.getChildren(sourceFile).map(function (child) {
            return nodeData(child, sourceFile, true);
        });
        return result;
    }

    function innermostNode(sourceFile, position) {
        var result = sourceFile;
        (function visit(node) {
            node.getChildren(sourceFile).forEach(function (child) {
                if (child.getStart(sourceFile) <= position && position < child.getEnd()) {
                    result = child;
                    visit(child);
                }
            });
        })(sourceFile);
        return result;
    }

    var structureKinds = [
        ts.SyntaxKind.Block, ts.SyntaxKind.ModuleBlock, ts.SyntaxKind.CaseBlock, ts.SyntaxKind.ClassDeclaration,
        ts.SyntaxKind.ClassExpression, ts.SyntaxKind.InterfaceDeclaration, ts.SyntaxKind.EnumDeclaration,
        ts.SyntaxKind.ObjectLiteralExpression, ts.SyntaxKind.TypeLiteral,
    ];

    // The language service over the documents the editor registers.
    function createParser(site) {
        var documents = new Map();
        var extraRootFiles = [];
        var reader = createSiteReader(site);
        var projectVersion = 0;
        var host = {
            getProjectVersion: function () {
                return String(projectVersion);
            },
            getCompilationSettings: function () {
                return defaultCompilerOptions;
            },
            getScriptFileNames: function () {
                return Array.from(documents.keys()).concat(extraRootFiles.filter(function (x) {
                    return !documents.has(x);
                }));
            },
            getScriptVersion: function (fileName) {
                var document = documents.get(fileName);
                return document ? String(document.version) : "0";
            },
            getScriptSnapshot: function (fileName) {
                var document = documents.get(fileName);
                var text = document ? document.text : reader.readFile(fileName);
                return text === undefined ? undefined : ts.ScriptSnapshot.fromString(text);
            },
            getCurrentDirectory: reader.getCurrentDirectory,
            getDefaultLibFileName: function () {
                return ts.combinePaths(reader.getCurrentDirectory(), "lib.d.ts");
            },
            fileExists: function (fileName) {
                return documents.has(fileName) || reader.fileExists(fileName);
            },
            readFile: function (fileName) {
                var document = documents.get(fileName);
                return document ? document.text : reader.readFile(fileName);
            },
            directoryExists: function () {
                return true;
            },
            getDirectories: function () {
                return [];
            },
            useCaseSensitiveFileNames: function () {
                return true;
            },
            log: trace,
        };
        var service = ts.createLanguageService(host, ts.createDocumentRegistry());
        var preferences = { includeCompletionsWithInsertText: true, allowTextChangesInNewFiles: true };

        function sourceFile(fileName) {
            return service.getProgram().getSourceFile(fileName);
        }

        function position(fileName, line, character) {
            return sourceFile(fileName).getPositionOfLineAndCharacter(line, character);
        }

        function quickInfo(fileName, pos) {
            var info = service.getQuickInfoAtPosition(fileName, pos);
            if (!info) return undefined;
            var checker = service.getProgram().getTypeChecker();
            var node = innermostNode(sourceFile(fileName), pos);
            var symbol = checker.getSymbolAtLocation(node);
            if (symbol) info.qualifiedName = checker.getFullyQualifiedName(symbol);
            return info;
        }

        function classifications(fileName, span) {
            var syntactic = service.getSyntacticClassifications(fileName, span);
            var semantic = service.getSemanticClassifications(fileName, span);
            var bySpan = new Map();
            syntactic.concat(semantic).forEach(function (x) {
                bySpan.set(x.textSpan.start + ":" + x.textSpan.length, x);
            });
            return Array.from(bySpan.values()).sort(function (a, b) {
                return a.textSpan.start - b.textSpan.start;
            });
        }

        function toRefactorEdits(edits) {
            if (!edits) return undefined;
            return {
                edits: edits.edits,
                renameFilename: edits.renameFilename === undefined ? null : edits.renameFilename,
                renameLocation: edits.renameLocation === undefined ? -1 : edits.renameLocation,
                commands: edits.commands || [],
            };
        }

        return {
            replaceDocument: function (fileName, text) {
                var document = documents.get(fileName);
                documents.set(fileName, { fileName: fileName, text: text, version: document ? document.version + 1 : 1 });
                projectVersion++;
            },
            removeDocument: function (fileName) {
                documents.delete(fileName);
                projectVersion++;
            },
            tryGetDocument: function (fileName) {
                return documents.get(fileName);
            },
            getAllDocuments: function () {
                return Array.from(documents.values());
            },
            getSourceFile: sourceFile,
            getSyntaxTreeData: function (fileName) {
                var file = sourceFile(fileName);
                return nodeData(file, file, true);
            },
            getDiagnostics: function (fileName) {
                return service.getSyntacticDiagnostics(fileName).concat(service.getSemanticDiagnostics(fileName)).map(toDiagnostic);
            },
            getNavigationBarItems: function (fileName) {
                return service.getNavigationBarItems(fileName);
            },
            getNavigationTree: function (fileName) {
                return service.getNavigationTree(fileName);
            },
            getOutliningSpans: function (fileName) {
                return service.getOutliningSpans(fileName);
            },
            getSmartFormatSymbol: function (fileName, pos) {
                var file = sourceFile(fileName);
                var node = innermostNode(file, pos);
                return node === file ? undefined : nodeData(node, file, false);
            },
            getStructureGuideNode: function (fileName) {
                var file = sourceFile(fileName);
                var result = [];
                (function visit(node) {
                    if (structureKinds.indexOf(node.kind) >= 0) result.push(nodeData(node, file, false));
                    ts.forEachChild(node, visit);
                })(file);
                return result;
            },
            getCompletionsAtPosition: function (fileName, line, character) {
                return service.getCompletionsAtPosition(fileName, position(fileName, line, character), preferences);
            },
            getCompletionEntryDetails: function (fileName, line, character, name) {
                var pos = position(fileName, line, character);
                var completions = service.getCompletionsAtPosition(fileName, pos, preferences);
                var entry = completions && completions.entries.filter(function (x) {
                    return x.name === name;
                })[0];
                return service.getCompletionEntryDetails(fileName, pos, name, toFormatSettings(null),
                    entry ? entry.source : undefined, preferences, entry ? entry.data : undefined);
            },
            getQuickInfoAtPosition: function (fileName, pos) {
                return quickInfo(fileName, pos);
            },
            getQuickInfoAtPositionWithName: function (fileName, line, character) {
                return quickInfo(fileName, position(fileName, line, character));
            },
            getSignatureHelpItems: function (fileName, line, character) {
                return service.getSignatureHelpItems(fileName, position(fileName, line, character), {});
            },
            getDefinitionAtPosition: function (fileName, line, character) {
                return service.getDefinitionAtPosition(fileName, position(fileName, line, character));
            },
            getDefinitionAtPositionFlat: function (fileName, pos) {
                return service.getDefinitionAtPosition(fileName, pos);
            },
            getReferencesAtPosition: function (fileName, line, character) {
                return service.getReferencesAtPosition(fileName, position(fileName, line, character));
            },
            getDocumentHighlights: function (fileName, line, character) {
                return service.getDocumentHighlights(fileName, position(fileName, line, character), [fileName]);
            },
            findReferences: function (fileName, line, character) {
                return service.findReferences(fileName, position(fileName, line, character));
            },
            getBreakpointStatementAtPosition: function (fileName, line, character) {
                return service.getBreakpointStatementAtPosition(fileName, position(fileName, line, character));
            },
            getApplicableRefactors: function (fileName, startLine, startCharacter, endLine, endCharacter) {
                var range = { pos: position(fileName, startLine, startCharacter), end: position(fileName, endLine, endCharacter) };
                return service.getApplicableRefactors(fileName, range, preferences);
            },
            getEditsForRefactor: function (fileName, formatOptions, startLine, startCharacter, endLine, endCharacter, refactorName, actionName) {
                var range = { pos: position(fileName, startLine, startCharacter), end: position(fileName, endLine, endCharacter) };
                return toRefactorEdits(service.getEditsForRefactor(fileName, toFormatSettings(formatOptions), range, refactorName, actionName, preferences));
            },
            getCodeFixesAtPosition: function (fileName, startLine, startCharacter, endLine, endCharacter, errorCode, formatOptions) {
                return service.getCodeFixesAtPosition(fileName, position(fileName, startLine, startCharacter),
                    position(fileName, endLine, endCharacter), [errorCode], toFormatSettings(formatOptions), preferences);
            },
            isValidBraceCompletionAtPosition: function (fileName, line, character, openingBrace) {
                return service.isValidBraceCompletionAtPosition(fileName, position(fileName, line, character), openingBrace);
            },
            getClassifications: function (fileName) {
                return classifications(fileName, { start: 0, length: sourceFile(fileName).text.length });
            },
            getPartialClassifications: function (fileName, start, length) {
                return classifications(fileName, { start: start, length: length });
            },
            getIndentationAtPosition: function (fileName, line, character, options) {
                return service.getIndentationAtPosition(fileName, position(fileName, line, character), toFormatSettings(options));
            },
            getDocCommentTemplateAtPosition: function (fileName, line, character) {
                return service.getDocCommentTemplateAtPosition(fileName, position(fileName, line, character));
            },
            getDefaultFormatCodeOptions: function () {
                return toFormatCodeOptions(toFormatSettings(null));
            },
            getFormattingEditsForDocument: function (fileName) {
                return service.getFormattingEditsForDocument(fileName, toFormatSettings(null));
            },
            getFormattingEditsForDocumentWitOptions: function (fileName, options) {
                return service.getFormattingEditsForDocument(fileName, toFormatSettings(options));
            },
            getFormattingEditsForRange: function (fileName, start, end) {
                return service.getFormattingEditsForRange(fileName, start, end, toFormatSettings(null));
            },
            getFormattingEditsForRangeWithOptions: function (fileName, start, end, options) {
                return service.getFormattingEditsForRange(fileName, start, end, toFormatSettings(options));
            },
            getFormattingEditsAfterKeystrokeWithOptions: function (fileName, pos, key, options) {
                return service.getFormattingEditsAfterKeystroke(fileName, pos, key, toFormatSettings(options));
            },
            // The files join the documents as roots of the program the service checks.
            createChecker: function (fileNames) {
                extraRootFiles = toArray(fileNames).map(String);
                projectVersion++;
            },
            // Writes the declarations (.d.ts) of the files through the site.
            generateDocumentation: function (fileNames) {
                var options = Object.assign({}, defaultCompilerOptions, { declaration: true, emitDeclarationOnly: true });
                var program = ts.createProgram(toArray(fileNames).map(String), options, createCompilerHost(site, options));
                program.emit();
            },
        };
    }

    // Type-checks and compiles files to JavaScript with source maps into an output folder.
    function createCompiler(site) {
        function options(outputDirectoryPath, emit) {
            return Object.assign({}, defaultCompilerOptions, {
                outDir: normalize(outputDirectoryPath),
                sourceMap: emit,
                noEmit: !emit,
            });
        }

        // Checking gives the type check of all the files; emitting gives only the diagnostics of
        // emitting, since a file compiled alone does not see the other files' declarations.
        function run(fileNames, compilerOptions, emit) {
            var program = ts.createProgram(fileNames.map(normalize), compilerOptions, createCompilerHost(site, compilerOptions));
            var diagnostics = emit ? [] : ts.getPreEmitDiagnostics(program).slice();
            if (emit) {
                var files = fileNames.map(function (x) {
                    return program.getSourceFile(normalize(x));
                });
                files.forEach(function (file) {
                    if (file) diagnostics = diagnostics.concat(program.emit(file).diagnostics);
                });
            }
            return diagnostics.map(toDiagnostic);
        }

        return {
            checkErrors: function (fileNames, outputDirectoryPath) {
                return run(toArray(fileNames).map(String), options(outputDirectoryPath, false), false);
            },
            compile: function (fileName, outputDirectoryPath) {
                return run([String(fileName)], options(outputDirectoryPath, true), true);
            },
        };
    }

    // A program over one file whose text the site holds, with its type checker.
    function createSymbolLoader(fileName, site) {
        var program = ts.createProgram([normalize(fileName)], defaultCompilerOptions, createCompilerHost(site, defaultCompilerOptions));
        var checker = program.getTypeChecker();
        return {
            getSourceFile: function (name) {
                return program.getSourceFile(normalize(name));
            },
            getDiagnostics: function (name) {
                var file = program.getSourceFile(normalize(name));
                return program.getSyntacticDiagnostics(file).concat(program.getSemanticDiagnostics(file)).map(toDiagnostic);
            },
            getSymbolAtLocation: function (node) {
                return checker.getSymbolAtLocation(node);
            },
        };
    }

    // Whether a name resolves to a type declared for the .NET host (clr.d.ts and the files it
    // references, generated into the AutoGenerated folder).
    function isClrDeclaration(program, checker, node) {
        var symbol = checker.getSymbolAtLocation(node);
        if (symbol && symbol.flags & ts.SymbolFlags.Alias) symbol = checker.getAliasedSymbol(symbol);
        if (!symbol || !symbol.declarations || symbol.declarations.length === 0) return false;
        return symbol.declarations.some(function (declaration) {
            var file = normalize(declaration.getSourceFile().fileName);
            return /(^|\/)clr\.d\.ts$/i.test(file) || /(^|\/)AutoGenerated\/[^\/]+\.d\.ts$/i.test(file);
        });
    }

    // Parses one file (its text given) in a program whose other files come from the site.
    function analyze(site, fileName, code) {
        var name = normalize(String(fileName));
        var overrides = new Map([[name, String(code)]]);
        var program = ts.createProgram([name], defaultCompilerOptions, createCompilerHost(site, defaultCompilerOptions, overrides));
        return { program: program, checker: program.getTypeChecker(), sourceFile: program.getSourceFile(name) };
    }

    function heritageExpressions(sourceFile) {
        var result = [];
        (function visit(node) {
            if ((ts.isClassDeclaration(node) || ts.isClassExpression(node)) && node.heritageClauses) {
                node.heritageClauses.forEach(function (clause) {
                    if (clause.token === ts.SyntaxKind.ExtendsKeyword) clause.types.forEach(function (type) {
                        result.push(type.expression);
                    });
                });
            }
            ts.forEachChild(node, visit);
        })(sourceFile);
        return result;
    }

    // Finds the base classes (extends ...) that are .NET host types.
    function createClrInheritanceParser(site) {
        return {
            findClrClassInheritanceCodeSpans: function (fileName, code) {
                if (isMissing(site)) {
                    // Without a site no declaration can be resolved: a base class the file itself
                    // does not declare is taken for a host type. Spans are given as line and character.
                    var file = ts.createSourceFile(String(fileName), String(code), ts.ScriptTarget.ES5, true);
                    var declared = new Set();
                    (function visit(node) {
                        if (ts.isClassDeclaration(node) && node.name) declared.add(node.name.text);
                        ts.forEachChild(node, visit);
                    })(file);
                    return heritageExpressions(file).filter(function (expression) {
                        return !declared.has(expression.getText(file));
                    }).map(function (expression) {
                        var start = expression.getStart(file);
                        return { start: file.getLineAndCharacterOfPosition(start), length: expression.getEnd() - start };
                    });
                }

                var analysis = analyze(site, fileName, code);
                return heritageExpressions(analysis.sourceFile).filter(function (expression) {
                    return isClrDeclaration(analysis.program, analysis.checker, expression);
                }).map(function (expression) {
                    var start = expression.getStart(analysis.sourceFile);
                    return { start: start, length: expression.getEnd() - start };
                });
            },
        };
    }

    // Finds the casts (expression as Type) to .NET host types, and to arrays of them (Array<Type>).
    function createClrCastParser(site) {
        return {
            findClrCastCodeSpans: function (fileName, code) {
                var analysis = analyze(site, fileName, code);
                var file = analysis.sourceFile;
                var result = [];
                (function visit(node) {
                    if (ts.isAsExpression(node) && ts.isTypeReferenceNode(node.type)) {
                        var typeName = node.type.typeName;
                        var args = node.type.typeArguments;
                        if (ts.isIdentifier(typeName) && typeName.text === "Array" && args && args.length === 1 && ts.isTypeReferenceNode(args[0])) {
                            typeName = args[0].typeName;
                        }
                        if (isClrDeclaration(analysis.program, analysis.checker, typeName)) {
                            var objectStart = node.expression.getStart(file);
                            var typeStart = node.type.getStart(file);
                            result.push({
                                objectSpan: { start: objectStart, length: node.expression.getEnd() - objectStart },
                                targetTypeSpan: { start: typeStart, length: node.type.getEnd() - typeStart },
                            });
                        }
                    }
                    ts.forEachChild(node, visit);
                })(file);
                return result;
            },
        };
    }

    trace("veldevikTsParser: TypeScript " + ts.version);

    return {
        createParser: createParser,
        createCompiler: createCompiler,
        createSymbolLoader: createSymbolLoader,
        createClrInheritanceParser: createClrInheritanceParser,
        createClrCastParser: createClrCastParser,
    };
})();
